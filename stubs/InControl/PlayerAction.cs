// Stand-in for the InControl add-on: PlayerAction (a named action fed by its bindings) and PlayerTwoAxisAction.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
	// Once per update its set reads every binding once (GetValue, keys and mouse through the engine's Input,
	// device controls from the set's device); the largest value is the action's value.
	public class PlayerAction : OneAxisInputControl
	{
		readonly List<BindingSource> defaultBindings = new List<BindingSource>();
		readonly List<BindingSource> bindings = new List<BindingSource>();

		public PlayerAction( string name, PlayerActionSet owner )
		{
			Name = name;
			Owner = owner;
			Bindings = new ReadOnlyCollection<BindingSource>( bindings );
			owner.AddPlayerAction( this );
		}

		public string Name { get; private set; }
		public PlayerActionSet Owner { get; private set; }
		public ReadOnlyCollection<BindingSource> Bindings { get; private set; }

		// The kind of binding that last gave the action a value.
		public BindingSourceType LastInputType { get; private set; }

		// Listen options for this action; null uses the owner's.
		public BindingListenOptions ListenOptions;

		public void AddDefaultBinding( params Key[] keys )
		{
			AddDefaultBinding( new KeyBindingSource( keys ) );
		}

		public void AddDefaultBinding( KeyCombo keyCombo )
		{
			AddDefaultBinding( new KeyBindingSource( keyCombo ) );
		}

		public void AddDefaultBinding( Mouse control )
		{
			AddDefaultBinding( new MouseBindingSource( control ) );
		}

		public void AddDefaultBinding( InputControlType control )
		{
			AddDefaultBinding( new DeviceBindingSource( control ) );
		}

		public void AddDefaultBinding( BindingSource binding )
		{
			if (binding == null || defaultBindings.Contains( binding ))
			{
				return;
			}
			defaultBindings.Add( binding );
			AddBinding( binding );
		}

		public bool AddBinding( BindingSource binding )
		{
			if (binding == null || bindings.Contains( binding ))
			{
				return false;
			}
			bindings.Add( binding );
			return true;
		}

		public bool HasBinding( BindingSource binding )
		{
			return binding != null && bindings.Contains( binding );
		}

		public void RemoveBinding( BindingSource binding )
		{
			bindings.Remove( binding );
		}

		public void ClearBindings()
		{
			bindings.Clear();
		}

		public void ResetBindings()
		{
			bindings.Clear();
			bindings.AddRange( defaultBindings );
		}

		public void ListenForBinding()
		{
			Owner.StartListening( this );
		}

		public void StopListeningForBinding()
		{
			if (IsListeningForBinding)
			{
				Owner.StopListening();
			}
		}

		public bool IsListeningForBinding
		{
			get { return Owner.ListeningAction == this; }
		}

		// Reads each binding once. No input while listening for a binding or while the set is disabled.
		internal void Update( ulong updateTick, InputDevice device, bool readBindings )
		{
			var value = 0.0f;
			var inputType = BindingSourceType.None;
			if (readBindings)
			{
				foreach (var binding in bindings.ToArray())
				{
					var bindingValue = binding.GetValue( device );
					if (System.Math.Abs( bindingValue ) > System.Math.Abs( value ))
					{
						value = bindingValue;
						inputType = binding.BindingSourceType;
					}
				}
			}
			if (inputType != BindingSourceType.None)
			{
				LastInputType = inputType;
			}
			UpdateWithValue( value, updateTick );
		}
	}


	// Two axes made of four actions: X = right - left, Y = up - down.
	public class PlayerTwoAxisAction : TwoAxisInputControl
	{
		readonly PlayerAction negativeXAction;
		readonly PlayerAction positiveXAction;
		readonly PlayerAction negativeYAction;
		readonly PlayerAction positiveYAction;

		internal PlayerTwoAxisAction( PlayerAction negativeXAction, PlayerAction positiveXAction,
		                              PlayerAction negativeYAction, PlayerAction positiveYAction )
		{
			this.negativeXAction = negativeXAction;
			this.positiveXAction = positiveXAction;
			this.negativeYAction = negativeYAction;
			this.positiveYAction = positiveYAction;
		}

		internal void Update( ulong updateTick )
		{
			UpdateWithAxes( positiveXAction.Value - negativeXAction.Value,
			                positiveYAction.Value - negativeYAction.Value, updateTick );
		}
	}
}
