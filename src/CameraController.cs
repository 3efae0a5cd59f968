/*
 * Routes gameplay requests for camera follow targets, shakes, influences and parallax to the
 * ProCamera2D and ProCamera2DShake singletons. While the component is enabled, a change of active
 * character makes the camera follow that character's sprite and snap straight to it. Target
 * changes either replace the whole target list or add and remove single targets, and starting a
 * shake stops any running shake first.
 */
using UnityEngine;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls.Player;

using Position = UnityEngine.Vector2;
using UnityToolbag;

public class CameraController : CacheBehaviour
{
    #region UnityFunctions

	/// <summary>
	/// Paired with OnDisable so a disabled controller no longer reacts to character switches.
	/// </summary>
	private void OnEnable()
	{
	    PlayerManager.OnActiveCharacterChanged += HandleOnActiveCharacterChange;
	}
	
	private void OnDisable()
	{
        PlayerManager.OnActiveCharacterChanged -= HandleOnActiveCharacterChange;
	}

    #endregion

    #region PrivateFunctions

    void HandleOnActiveCharacterChange(CharacterManager newCharacter)
    {
        // The camera is retargeted and then snapped at once, so it does not pan across the level
        // from the previous character.
        SetTarget(newCharacter.Parent.PlayerWorldPosition.SpriteTransform);
        MoveCameraInstantlyToPosition(newCharacter.Parent.PlayerWorldPosition.SpriteTransform.position);
    }

    private void RemoveCameraTargets()
    {
        // A duration of 0 removes the targets at once rather than over time.
        ProCamera2D.Instance.RemoveAllCameraTargets(0);
    }

    public void SetParallaxRootPosition()
    {
        ProCamera2DParallax parallax = ProCamera2D.Instance.GetComponent<ProCamera2DParallax>();

        // Does nothing when the camera has no parallax component.
        if (parallax != null)
        {
            parallax.CalculateParallaxObjectsOffset();
        }
    }

    public void MoveCameraInstantlyToPosition(Position position)
    {
        ProCamera2D.Instance.MoveCameraInstantlyToPosition(position);
    }

    public void Shake(ShakePreset shakePreset)
    {
        // A null preset is ignored and leaves any running shake untouched.
        if (shakePreset != null)
        {
            // The running shake is stopped first so the new preset does not stack on top of it.
            ProCamera2DShake.Instance.StopShaking();
            ProCamera2DShake.Instance.Shake(shakePreset);
        }
    }

    public void ConstantShake(ConstantShakePreset constantShakePreset)
    {
        ProCamera2DShake.Instance.StopShaking();
        ProCamera2DShake.Instance.ConstantShake(constantShakePreset);
    }

    public void StopShaking(float duration = 0)
    {
        // A positive duration fades constant shaking out over that time, as with StopShaking(.1f);
        // zero or a negative value stops all shaking at once.
        if (duration > 0)
        {
            ProCamera2DShake.Instance.StopConstantShaking(duration);
        }
        else
        {
            ProCamera2DShake.Instance.StopShaking();
        }
    }

    #endregion

    #region PublicFunctions

    /// <summary>
    /// Suscribe to the OnActiveCharacterChanged event
    /// </summary>
    public void SuscribeOnActivePlayerchange()
    {
        PlayerManager.OnActiveCharacterChanged += HandleOnActiveCharacterChange;
    }

    /// <summary>
    /// UnSuscribe to the OnActiveCharacterChanged event
    /// </summary>
    public void UnSuscribeOnActivePlayerchange()
    {
        PlayerManager.OnActiveCharacterChanged -= HandleOnActiveCharacterChange;
    }

    public void SetTarget(Transform target)
    {
        // Clearing first leaves the given transform as the only target the camera follows.
        RemoveCameraTargets();
        ProCamera2D.Instance.AddCameraTarget(target);
    }

    public void SetTargets(IEnumerable<Transform> targets, float moveSpeed)
    {
        RemoveCameraTargets();
        foreach (var tg in targets)
        {
            // Each target gets full horizontal and vertical influence, and moveSpeed goes in the
            // argument position that AddTarget calls duration.
            ProCamera2D.Instance.AddCameraTarget(tg, 1f, 1f, moveSpeed);
        }
    }

    public void AddTarget(Transform target, float targetInfluenceH = 1f, float targetInfluenceV = 1f, float duration = 0f, Vector2 targetOffset = new Vector2())
    {
        ProCamera2D.Instance.AddCameraTarget(target, targetInfluenceH, targetInfluenceV, duration, targetOffset);
    }

    public void RemoveTarget(Transform target, float duration = 0f)
    {
        ProCamera2D.Instance.RemoveCameraTarget(target, duration);
    }

    public void ApplyInfluence(Vector2 influence, float duration = 0)
    {
        // Only an exact 0 takes the untimed call; any other value, negative included, is wrapped
        // in one-element arrays for the timed call.
        if (duration == 0)
        {
            ProCamera2D.Instance.ApplyInfluence(influence);
        }
        else
        {
            Vector2[] influences = { influence };
            float[] duratios = { duration };
            ProCamera2D.Instance.ApplyInfluencesTimed(influences, duratios);
        }
    }

    #endregion
}
