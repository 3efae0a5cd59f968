/*
 * Character audio with no behaviour beyond its CharacterAudio base.
 */
namespace CrossingSouls.Player
{
  public class KevinAudio : CharacterAudio
  {

  }
}
