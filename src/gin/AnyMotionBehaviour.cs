/*
 * Animates its parent with sine-wave scale pulsing, steady rotation, back-and-forth movement along
 * one direction and alpha fading. Each effect is switched on by a nonzero speed and runs
 * independently of the others. init gives a random angle to any start phase still at the
 * float.MaxValue marker. update, called with the elapsed time, then writes the parent's animation
 * offsets until Duration runs out.
 */
using velleza;

namespace gin
{
	public class AnyMotionBehaviour : velleza.behaviour.Behaviour
	{
		public float ScaleStart = float.MaxValue;
		public float ScaleSpeed = 0;
		public float ScaleSize = 0;

		public float RotationSpeed = 0;

		public float MoveStart = float.MaxValue;
		public float MoveSpeed = 0;
		public float MoveSize = 0;
		/// <summary>
		/// Picked once when the instance is constructed, as an angle in degrees; its sine and
		/// cosine split the movement between X and Y.
		/// </summary>
		public float MoveDirection = velleza.util.Random.Float(0, 360);

		public float AlphaSpeed = 0;
		public float AlphaSize = 0;

		public float Delay = 0;
		public float Duration = 0;

		public override void init()
		{
			base.init();

			//randomize starts
			if (ScaleStart == float.MaxValue)
			{
				ScaleStart = velleza.util.Random.Float(0, 360);
			}

			if (MoveStart == float.MaxValue)
			{
				MoveStart = velleza.util.Random.Float(0, 360);
			}
		}

		public override bool update(float time)
		{
			// Before Delay nothing is written, but returning true keeps the behaviour alive; with
			// Duration 0 it never ends, otherwise it returns false once Delay + Duration has
			// passed.
			if (time < Delay) return true;
			if (Duration > 0 && (time - Delay) > Duration) return false;

			if (ScaleSpeed != 0)
			{
				parent.AnimScale = Mathf.SinDeg(time * ScaleSpeed + ScaleStart) * ScaleSize;
			}

			if (RotationSpeed != 0)
			{
				// Adds RotationSpeed on every update call, so the turning rate follows the update
				// rate rather than the elapsed time.
				parent.Rotation = parent.Rotation + RotationSpeed;
			}

			if (MoveSpeed != 0)
			{
				parent.AnimX = Mathf.SinDeg(MoveDirection) * Mathf.SinDeg(time * MoveSpeed + MoveStart) * MoveSize;
				parent.AnimY = Mathf.CosDeg(MoveDirection) * Mathf.SinDeg(time * MoveSpeed + MoveStart) * MoveSize;
			}

			if (AlphaSpeed != 0)
			{
				// Maps the sine's -1..1 range to -AlphaSize..0; for example AlphaSize 0.4 swings
				// AnimAlpha between -0.4 and 0, so this effect only ever lowers alpha.
				parent.AnimAlpha = -(Mathf.SinDeg(time * AlphaSpeed) * AlphaSize / 2 + AlphaSize / 2);
			}

			return true;
		}




	}
}
