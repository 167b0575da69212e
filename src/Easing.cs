/*
 * Easing curves on t in [0, 1]: each maps 0 to 0 and 1 to 1. Inputs are not clamped, and slightly
 * past 1 each curve still gives a value close to 1.
 */
public static class Easing {

	public static class Quadratic {

		public static float Out (float t) {
			return t * (2f - t);
		}

		public static float InOut (float t) {
			if (t < 0.5f) {
				return 2f * t * t;
			}
			t = 1f - t;
			return 1f - 2f * t * t;
		}
	}

	public static class Cubic {

		public static float In (float t) {
			return t * t * t;
		}

		public static float Out (float t) {
			t = 1f - t;
			return 1f - t * t * t;
		}

		public static float InOut (float t) {
			if (t < 0.5f) {
				return 4f * t * t * t;
			}
			t = 1f - t;
			return 1f - 4f * t * t * t;
		}
	}

	public static class Quartic {

		public static float In (float t) {
			return t * t * t * t;
		}
	}

	public static class Bounce {

		public static float In (float t) {
			return 1f - Out(1f - t);
		}

		public static float Out (float t) {
			if (t < 1f / 2.75f) {
				return 7.5625f * t * t;
			}
			if (t < 2f / 2.75f) {
				t -= 1.5f / 2.75f;
				return 7.5625f * t * t + 0.75f;
			}
			if (t < 2.5f / 2.75f) {
				t -= 2.25f / 2.75f;
				return 7.5625f * t * t + 0.9375f;
			}
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		}
	}
}
