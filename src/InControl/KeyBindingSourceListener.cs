/*
 * Key-combination detector for rebinding, polled once per update by Listen. It first waits for an
 * update with no keys held, then records the first combination detected after that. Once that
 * combination is released, it returns it as a KeyBindingSource and resets for the next listen.
 */
namespace InControl
{
	public class KeyBindingSourceListener : BindingSourceListener
	{
		KeyCombo detectFound;
		int detectPhase = 0;


		public void Reset()
		{
			detectFound.Clear();
			detectPhase = 0;
		}


		public BindingSource Listen( BindingListenOptions listenOptions, InputDevice device )
		{
			if (!listenOptions.IncludeKeys)
			{
				return null;
			}

			if (detectFound.IncludeCount > 0 && !detectFound.IsPressed && detectPhase == 2)
			{
				var bindingSource = new KeyBindingSource( detectFound );
				Reset();
				return bindingSource;
			}

			var keyCombo = KeyCombo.Detect(listenOptions.IncludeModifiersAsFirstClassKeys);

			if (keyCombo.IncludeCount > 0)
			{
				if (detectPhase == 1)
				{
					detectFound = keyCombo;
					detectPhase = 2;
				}
			}
			else
			{
				if (detectPhase == 0)
				{
					detectPhase = 1;
				}
			}

			return null;
		}
	}
}
