/*
 * After the camera moves each frame, shifts this object by the camera's displacement since the
 * last frame times parallaxScale, leaving z unchanged.
 */
using UnityEngine;

using UnityToolbag;

public class ParallaxFromCamera : CacheBehaviour
{
    #region PUBLIC

    [SerializeField]
    private float   parallaxScale;

    #endregion

    #region PRIVATE

    private Transform _cameraTransform;

    private Vector3 _previousCameraPos;

    #endregion

    #region UNITY CALLBACKS

    void Start()
    {
        _cameraTransform = Camera.main.transform;
        _previousCameraPos = _cameraTransform.position;
    }
	
	void LateUpdate () 
	{
        Vector3 parallax = ( _previousCameraPos - _cameraTransform.position ) * -parallaxScale;

        Vector3 parallaxPos = new Vector3(transform.position.x + parallax.x, transform.position.y + parallax.y, transform.position.z);

        // The whole offset is applied: a camera move of +1 in x at scale 0.5 shifts this object by +0.5.
        transform.position = parallaxPos;

        _previousCameraPos = _cameraTransform.position;
    }

    #endregion
}
