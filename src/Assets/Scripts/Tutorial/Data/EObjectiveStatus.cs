namespace CogScenario {
	// where a tutorial objective stands: not yet shown, the current one, done
	public enum EObjectiveStatus {
		UNAVAILABLE,
		ACTIVE,
		COMPLETE
	}
}
