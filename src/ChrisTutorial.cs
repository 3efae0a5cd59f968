/*
 * Runs a ball-throwing tutorial. After an initial delay, a coroutine plays a reaction animation in
 * waves while the game is playing. Projectiles that hit this object's trigger are counted until
 * the objective completes a quest.
 */
using ArcadeBeats.Pools;
using System.Collections;
using PixelCrushers.DialogueSystem;
using UnityEngine;


public class ChrisTutorial : MonoBehaviour
{
    private StaticShooter _staticShooter;
    private int _balls;
    private int _ballsReturned;

    public float delay;
    public float timeBetweenWaves;
    public float timeBetweenBalls;

    public int ballsPerRow;
    public int ballsObjective = 5;

    public Animator animator;

    private void Start()
    {
        // The shooter is searched for among this object and its children, and Shoot relies on it
        // being found.
        _staticShooter = GetComponentInChildren(typeof(StaticShooter)) as StaticShooter;
        StartCoroutine(ThowBall());
    }
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Projectile"))
        {
            _ballsReturned++;

            // Equality, not >=, so the quest state is set only on the hit that reaches the
            // objective; with ballsObjective 5 that is the fifth hit.
            if (ballsObjective == _ballsReturned)
            {
                QuestLog.SetQuestState("ST_lvl01_01_BaseballDad", QuestState.Success);
                StopAllCoroutines();
            }
        }
    }
    private IEnumerator ThowBall()
    {
        yield return new WaitForSeconds(delay);

        while (true)
        {
            // The coroutine never increments _balls itself, so this loop ends only after Shoot has
            // been called ballsPerRow times.
            while (_balls < ballsPerRow)
            {
                // Throwing pauses here, frame by frame, whenever the game leaves the Playing
                // state.
                while (GameManager.State != GameManager.States.Playing)
                {
                    yield return null;
                }

                animator.Play("Reactions.Reaction 01");
                yield return new WaitForSeconds(timeBetweenBalls);
            }

            _balls = 0;
            yield return new WaitForSeconds(timeBetweenWaves);
        }
    }

    public void Shoot()
    {
        _staticShooter.Shoot();
        _balls++;
    }
}
