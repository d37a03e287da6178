using UnityEngine;

/* In order to use this component it must be paired with a tk2dSlicedSprite (there is no generic way to scale an entire tk2dSprite with scale ) */
[ExecuteInEditMode]
public class CogScale9TransformBehavior : CogScaleTransformBehavior {
	private tk2dSlicedSprite _sprite9;
	
	public Vector2 BaseDimensions;
	
	public void RefreshBaseDimensions() {
		tk2dSpriteDefinition curDef = _sprite9.GetCurrentSpriteDef();
		// Dividing this bound by the texel size turns it into the texel units that dimensions
		// uses.
		Vector3 boundingBox = curDef.boundsData[1];
		
		BaseDimensions = new Vector2(boundingBox.x / curDef.texelSize.x, boundingBox.y / curDef.texelSize.y);
		_sprite9.dimensions = BaseDimensions;
	}
	
	protected override void RefreshComponents() {
		base.RefreshComponents();
		
		// Only a sliced sprite is kept; otherwise _sprite9 stays null and every refresh logs a
		// warning.
		if (sprite != null && sprite as tk2dSlicedSprite != null) {
			_sprite9 = (tk2dSlicedSprite)sprite;
		}
	}
	
	protected override void RefreshSpriteScale(Vector3 totalScale) {
		if (_sprite9 != null) {
			_sprite9.scale = _lastParentScale * SPRITE_SCALE_MODIFIER;
			// Resizing goes through dimensions rather than scale, so the slice borders keep their
			// size; dimensions = BaseDimensions × local scale × GetScaleBy().
			_sprite9.dimensions = CogUtil.Multiply(BaseDimensions, GetLocalScale());
			_sprite9.dimensions = CogUtil.Multiply(_sprite9.dimensions, GetScaleBy());
		} else {
			Debug.LogWarning("SliceSprite could not be found during refresh on " + this);
		}
	}
}
