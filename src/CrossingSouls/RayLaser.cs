/*
 * Drives a beam that grows, flickers and shrinks, keeping a damage area sized to the beam.
 * Enabling starts ShootLaser, which after a delay plays the start sound, shows the muzzle and
 * launches two coroutines: Scale widens the beam's x each frame while Stabilize jitters its y
 * every frame. LaserOff stops these before Decrease shrinks y to zero and hides the overlay and
 * attack area. OnDisable puts both scales back to one, so the next enable grows from the same
 * size.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CrossingSouls;

namespace CrossingSouls
{
    public class RayLaser : MonoBehaviour
    {
        public bool decrease;

        [Header("Overlay")]
        public GameObject Overlay;

        [Header("Audio")]
        public AudioClip laserOn;
        public AudioClip laserIdle;
        public AudioClip laserOff;

        AudioSource _audioSource;
        GameObject _muzzle;
        GameObject _startParticles;
        GameObject _laser;
        GameObject _attackArea;

        private ObjectWorldPosition _objectWorldPosition;

        [Header("Laser")]
        public float startDealy = 1f;
        public float maxScale = 100;
        public float scaleSpeed = 5;

        [Header("Stability")]
        public float minStability = 0.8f;
        public float maxStability = 1.1f;

        public float overlayStartDealy = 1f;

        void Awake()
        {
            _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;

            _laser = _objectWorldPosition.SpriteTransform.FindChild("Laser").gameObject;
            _muzzle = transform.FindChild("Muzzle").gameObject;
            // Start Particles is optional and stays null when absent; the other children are
            // looked up without a null check, and Laser is found under the sprite transform rather
            // than this one.
            _startParticles = transform.FindChild("Start Particles") != null ? transform.FindChild("Start Particles").gameObject : null;
            _attackArea = transform.FindChild("Attack Area").gameObject;
            _audioSource = transform.FindChild("SFX").GetComponent(typeof(AudioSource)) as AudioSource;
        }

        void OnEnable()
        {
            LaserOn();
        }

        public void LaserOn()
        {
            StartCoroutine(ShootLaser());
        }

        public void LaserOff()
        {
            // Stopping every coroutine first matters: Stabilize rewrites the beam's y each frame,
            // so if it kept running, Decrease's shrinking loop could never reach zero.
            StopAllCoroutines();
            StartCoroutine(Decrease());
        }

        void OnDisable()
        {
            _muzzle.SetActive(false);
            // Resetting to one lets Scale count up from the same start each time; with maxScale
            // 100 and scaleSpeed 5, x goes 1, 6, ... 96, 101, so the beam grows over 20 frames.
            _laser.transform.localScale = Vector3.one;
            _attackArea.transform.localScale = Vector3.one;
            Overlay.SetActive(false);
            _audioSource.Stop();
        }

        IEnumerator ShootLaser()
        {
            if (_startParticles != null)
            {
                (_startParticles.GetComponent(typeof(ParticleSystem)) as ParticleSystem).Play();
            }
            yield return new WaitForSeconds(startDealy);
            PlaySFX(laserOn);
            _muzzle.SetActive(true);
            StartCoroutine(Scale());
            StartCoroutine(Stabilize());
            yield return new WaitForSeconds(overlayStartDealy);
            Overlay.SetActive(true);
        }

        IEnumerator Decrease()
        {
            List<ParticleSystem> particles = new List<ParticleSystem>();
            transform.GetComponentsInChildren<ParticleSystem>(particles);
            particles.ForEach(x => x.Stop());

            PlaySFX(laserOff);

            // Each frame takes 0.05 off y, so a beam left at a stability value of 1.0 vanishes in
            // about 20 frames; the attack area follows with the same y and x at 8 per 100 of the
            // beam's.
            while (_laser.transform.localScale.y > 0)
            {
                Vector3 newScaleLaser = _laser.transform.localScale;
                newScaleLaser.y -= 0.05f;
                _laser.transform.localScale = newScaleLaser;
                newScaleLaser.x = newScaleLaser.x * 8 / 100;
                _attackArea.transform.localScale = newScaleLaser;

                yield return null;
            }
            Overlay.SetActive(false);
            _attackArea.SetActive(false);
            
        }

        IEnumerator Scale()
        {
            _attackArea.transform.localScale = _laser.transform.localScale;
            _attackArea.SetActive(true);
            while (_laser.transform.localScale.x < maxScale)
            {
                Vector3 newScaleLaser = _laser.transform.localScale;
                newScaleLaser.x += scaleSpeed;
                _laser.transform.localScale = newScaleLaser;

                // The attack area keeps the beam's scale with x cut to 8 of every 100, e.g. beam x
                // 100 gives area x 8; the looping idle sound starts only once x reaches maxScale.
                newScaleLaser.x = newScaleLaser.x * 8 / 100;
                _attackArea.transform.localScale = newScaleLaser;

                yield return null;
            }
            PlaySFX(laserIdle, true);
        }

        IEnumerator Stabilize()
        {
            while (true)
            {
                // A fresh value between minStability and maxStability is drawn every frame, so the
                // beam's thickness flickers.
                float range = UnityEngine.Random.Range(minStability, maxStability);
                stabilize(_laser.transform, range);

                yield return null;
            }
        }

        void stabilize(Transform laser, float range)
        {
            Vector3 scale = laser.transform.localScale;
            scale.y = range;
            laser.transform.localScale = scale;
        }

        void PlaySFX(AudioClip audioClip, bool loop = false)
        {
            // A null clip is skipped, leaving whatever clip was already playing untouched.
            if (audioClip != null)
            {
                _audioSource.Stop();
                _audioSource.clip = audioClip;
                _audioSource.loop = loop;
                _audioSource.Play();
            }
        }
    }
}
