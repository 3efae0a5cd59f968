// Stand-in for the InControl add-on: PlayerActionSet (a group of actions updated once per frame).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
	// Made, it joins the InputManager's update (Engine.EarlyUpdate); Destroy takes it out. Each update reads
	// its actions from the active device and the engine's Input, then its two-axis actions from their actions,
	// then runs binding listening. LastInputType follows the kind of binding behind the newest input (an action
	// whose value changed and is not zero); OnLastInputTypeChanged is raised when it changes.
	public abstract class PlayerActionSet
	{
		static Type keyListenerType;

		readonly List<PlayerAction> actions = new List<PlayerAction>();
		readonly List<PlayerTwoAxisAction> twoAxisActions = new List<PlayerTwoAxisAction>();
		readonly List<BindingSourceListener> listeners = new List<BindingSourceListener>();

		protected PlayerActionSet()
		{
			Enabled = true;
			ListenOptions = new BindingListenOptions();
			Actions = new ReadOnlyCollection<PlayerAction>( actions );
			InputManager.AttachPlayerActionSet( this );
		}

		public ReadOnlyCollection<PlayerAction> Actions { get; private set; }
		public bool Enabled { get; set; }
		public BindingListenOptions ListenOptions { get; set; }
		public BindingSourceType LastInputType { get; private set; }
		public event Action<BindingSourceType> OnLastInputTypeChanged;

		internal PlayerAction ListeningAction { get; private set; }

		public PlayerAction CreatePlayerAction( string name )
		{
			return new PlayerAction( name, this );
		}

		/// <summary>
		/// Names are not checked here, so a second action with the same name is simply added; the
		/// add-on's set throws when a name is already in it.
		/// </summary>
		internal void AddPlayerAction( PlayerAction action )
		{
			actions.Add( action );
		}

		public PlayerTwoAxisAction CreateTwoAxisPlayerAction( PlayerAction negativeXAction, PlayerAction positiveXAction,
		                                                      PlayerAction negativeYAction, PlayerAction positiveYAction )
		{
			var twoAxisAction = new PlayerTwoAxisAction( negativeXAction, positiveXAction, negativeYAction, positiveYAction );
			twoAxisActions.Add( twoAxisAction );
			return twoAxisAction;
		}

		// No more updates; the actions read nothing from then on.
		public void Destroy()
		{
			ListeningAction = null;
			InputManager.DetachPlayerActionSet( this );
			ClearInputState();
		}

		public void ClearInputState()
		{
			foreach (var action in actions)
			{
				action.ClearInputState();
			}
			foreach (var twoAxisAction in twoAxisActions)
			{
				twoAxisAction.ClearInputState();
			}
		}

		internal void Update( ulong updateTick, float deltaTime )
		{
			// Every set reads the InputManager's active device here; the add-on's set also has its
			// own Device property and falls back to the active device only when that is null.
			var device = InputManager.ActiveDevice;
			var lastInputType = LastInputType;
			foreach (var action in actions.ToArray())
			{
				action.Update( updateTick, device, Enabled && action != ListeningAction );
				if (action.RawValue != 0.0f && action.HasChanged && action.LastInputType != BindingSourceType.None)
				{
					lastInputType = action.LastInputType;
				}
			}
			foreach (var twoAxisAction in twoAxisActions)
			{
				twoAxisAction.Update( updateTick );
			}

			if (lastInputType != LastInputType)
			{
				LastInputType = lastInputType;
				if (OnLastInputTypeChanged != null)
				{
					OnLastInputTypeChanged( lastInputType );
				}
			}

			if (ListeningAction != null)
			{
				Listen( ListeningAction, device );
			}
		}

		internal void StartListening( PlayerAction action )
		{
			if (listeners.Count == 0)
			{
				CreateListeners();
			}
			foreach (var listener in listeners)
			{
				listener.Reset();
			}
			ListeningAction = action;
		}

		internal void StopListening()
		{
			ListeningAction = null;
		}

		// The key listener is the game's own class (InControl.KeyBindingSourceListener), found by name.
		void CreateListeners()
		{
			if (keyListenerType == null)
			{
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					keyListenerType = assembly.GetType( "InControl.KeyBindingSourceListener" );
					if (keyListenerType != null)
					{
						break;
					}
				}
			}
			// When no type of that name is loaded, no key listener is made, so listening finds
			// only device and mouse bindings; the add-on ships its own key listener.
			if (keyListenerType != null)
			{
				listeners.Add( (BindingSourceListener) Activator.CreateInstance( keyListenerType ) );
			}
			listeners.Add( new DeviceBindingSourceListener() );
			listeners.Add( new MouseBindingSourceListener() );
		}

		void Listen( PlayerAction action, InputDevice device )
		{
			var options = action.ListenOptions ?? ListenOptions;
			BindingSource binding = null;
			foreach (var listener in listeners)
			{
				binding = listener.Listen( options, device );
				if (binding != null)
				{
					break;
				}
			}
			if (binding == null)
			{
				return;
			}

			if (options.OnBindingFound != null && !options.OnBindingFound( action, binding ))
			{
				return;
			}
			if (action.HasBinding( binding ))
			{
				Reject( options, action, binding, BindingSourceRejectionType.DuplicateBindingOnAction );
				return;
			}
			if (!options.AllowDuplicateBindingsPerSet)
			{
				foreach (var other in actions)
				{
					if (other != action && other.HasBinding( binding ))
					{
						Reject( options, action, binding, BindingSourceRejectionType.DuplicateBindingOnActionSet );
						return;
					}
				}
			}

			StopListening();
			if (options.MaxAllowedBindings > 0)
			{
				while (action.Bindings.Count >= options.MaxAllowedBindings)
				{
					action.RemoveBinding( action.Bindings[0] );
				}
			}
			action.AddBinding( binding );
			if (options.OnBindingAdded != null)
			{
				options.OnBindingAdded( action, binding );
			}
		}

		static void Reject( BindingListenOptions options, PlayerAction action, BindingSource binding,
		                    BindingSourceRejectionType rejectionType )
		{
			if (options.OnBindingRejected != null)
			{
				options.OnBindingRejected( action, binding, rejectionType );
			}
		}
	}
}
