/// <summary>
/// A controller whose object CogAssetController keeps in a pool: assembled when taken out, disassembled when put back.
/// </summary>
public interface IPoolableController
{
	void Assemble();
	void Disassemble();
}
