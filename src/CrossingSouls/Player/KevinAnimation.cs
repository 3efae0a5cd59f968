/*
 * Kevin's character animation, which on enable also clears any pending Jump trigger on the
 * animator.
 */
namespace CrossingSouls.Player
{
  using UnityEngine;
  using TileDev;

  public class KevinAnimation : CharacterAnimation
  {
    public override void Init()
    {
      base.Init();
    }

    protected override void OnEnable()
    {
      base.OnEnable();

      animator.ResetTrigger("Jump");
    }
  }
}
