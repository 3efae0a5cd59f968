using UnityEngine;

namespace CrossingSouls
{
    /// <summary>
    /// Something the hero can interact with; the action prompt lets the one of highest priority interact.
    /// </summary>
    public interface IInteractuable
    {
        int priority { get; }
        bool canInteract { get; set; }
        void OnTriggerEnter2D(Collider2D other);
        void OnTriggerStay2D(Collider2D other);
        void OnTriggerExit2D(Collider2D other);
    }
}
