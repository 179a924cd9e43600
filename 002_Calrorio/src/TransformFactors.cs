/*
 * Holds one set of scale, rotation and translation values and copies them onto WPF transforms;
 * Randomise must be called first, or every value stays zero.
 */
using System;
using System.Windows.Media;

namespace Calrorio
{
	class TransformFactors
	{
		public double Scale { get; set; }
		public double Rotation { get; set; }
		public double TranslateX { get; set; }
		public double TranslateY { get; set; }

		private const double MAX_SCALE = 5;
		private const double MAX_TRANSLATE = 96;
		private const double MAX_ROTATE = 90;

		/// <summary>
		/// A single generator is shared by all instances and seeded once from the clock.
		/// </summary>
		private static Random random;
		static TransformFactors()
		{
			random = new Random((int)DateTime.Now.Ticks);
		}

		/// <summary>
		/// Randomise all the values
		/// </summary>
		public void Randomise()
		{
			Scale = random.NextDouble() * MAX_SCALE;
			// Maps NextDouble's range [0,1) onto [-96,96); for example, 0.25 gives 0.25*192-96 =
			// -48. Rotation uses the same pattern for [-90,90).
			TranslateX = random.NextDouble() * MAX_TRANSLATE * 2 - MAX_TRANSLATE;
			TranslateY = random.NextDouble() * MAX_TRANSLATE * 2 - MAX_TRANSLATE;
			Rotation = random.NextDouble() * MAX_ROTATE * 2 - MAX_ROTATE;
		}

		public void ApplyTo(ScaleTransform scale)
		{
			scale.ScaleX = scale.ScaleY = Scale;
		}

		public void ApplyTo(TranslateTransform translate)
		{
			translate.X = TranslateX;
			translate.Y = TranslateY;
		}

		public void ApplyTo(RotateTransform rotate)
		{
			rotate.Angle = Rotation;
		}
	}
}
