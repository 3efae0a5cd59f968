/*
 * Every lifecycle hook and every grounded, in-air, resting, special and evade state handler only
 * forwards to CSCharacterController, so this character moves exactly as the base controller does.
 * Overriding them keeps a place to add character-specific behaviour per state without touching the
 * shared controller, but today nothing is added.
 */
namespace CrossingSouls.Player {
	
	public class KevinController : CSCharacterController {
		
		// Methods
		
		public KevinController(){}

		/// <summary>
		/// Init keeps the base setup and adds nothing.
		/// </summary>
		public override void Init () {
			base.Init();
		}
		
		protected override void Awake () {
			base.Awake();
		}

		protected override void OnEnable() {
			base.OnEnable();
		}
		
		protected override void Start () {
			base.Start();
		}

		protected override void Update () {
			base.Update();
		}

		protected override void OnDisable() {
			base.OnDisable();
		}

		// Grounded
		protected override void Grounded_Enter() {
			base.Grounded_Enter();
		}

		protected override void Grounded_Update() {
			base.Grounded_Update();
		}

		protected override void Grounded_Exit() {
			base.Grounded_Exit();
		}

		// InAir
		protected override void InAir_Enter() {
			base.InAir_Enter();
		}

		protected override void InAir_Update() {
			base.InAir_Update();
		}

		protected override void InAir_Exit() {
			base.InAir_Exit();
		}

		// Resting

		protected override void Resting_Enter() {
			base.Resting_Enter();
		}
		
		protected override void Resting_Update() {
			base.Resting_Update();
		}

		protected override void Resting_LateUpdate() {
			base.Resting_LateUpdate();
		}

		protected override void Resting_Exit() {
			base.Resting_Exit();
		}

		// Special
		protected override void Special_Enter() {
			base.Special_Enter();
		}
		
		protected override void Special_Update() {
			base.Special_Update();
		}
		
		protected override void Special_Exit() {
			base.Special_Exit();
		}
		
		// Evade
		protected override void Evade_Enter() {
			base.Evade_Enter();
		}
		
		protected override void Evade_Update() {
			base.Evade_Update();
		}

		protected override void Evade_LateUpdate() {
			base.Evade_LateUpdate();
		}
		
		protected override void Evade_Exit() {
			base.Evade_Exit();
		}		

	}
	
}
