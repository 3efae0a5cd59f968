/*
 * One obstacle row: when it comes, its alert flags and its per-lane types. AlertHandler reads
 * indices 0 to 2, so three entries are needed.
 */
using System;

namespace CrossingSouls.Arcade.Bikes {
	[Serializable]
	public struct ObstacleInfo {
		public float atTime;
		public bool isSurprise;
		public bool ignoreAlert;
		public ObstacleType[] obstacletypes;

		public ObstacleInfo (ObstacleType[] t, float at, bool s, bool i) {
			atTime = at;
			obstacletypes = t;
			isSurprise = s;
			ignoreAlert = i;
		}
	}
}
