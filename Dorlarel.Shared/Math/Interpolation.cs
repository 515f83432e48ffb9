/*
 * Static one-shot form of the same spline fit, which evaluates a whole ascending array of new x
 * values in one pass. It returns null unless both source arrays have the same length with more
 * than three points, newX has more entries than sourceX, newX starts and ends on the first and
 * last knots, and no two neighbouring knots coincide.
 */
using System;
using System.CodeDom.Compiler;

namespace Dorlarel.Shared.Math
{
	/// <summary>
	/// Не охота разбираться в IDL-метоже /cubic
	/// </summary>
	public class Interpolation
	{
		public static double[] CubicInterpolation(double[] sourceX,
			double[] sourceY,
			double[] newX)
		{
			long N = sourceX.Length;

			if (sourceX.Length != sourceY.Length)
			{
				return null;
			}

			if (sourceX.Length <= 3)
			{
				return null;
			}

			if (sourceX.Length >= newX.Length)
			{
				return null;
			}

			if (sourceX[0] != newX[0])
			{
				return null;
			}

			if (sourceX[sourceX.Length -1] != newX[newX.Length - 1])
			{
				return null;
			}

			long countMinus1 = N - 1;

			double[] h = new double[countMinus1];
			double[] c = new double[N];
			double[] a = new double[N];
			double[] b = new double[N];
			double[] r = new double[N];
			double[][] coefs = new double[4][];
			for (long i = 0; i < 4; i++)
			{
				coefs[i] = new double[countMinus1];
			}


			for (long i = 0; i + 1 <= countMinus1; i++)
			{
				h[i] = sourceX[i + 1] - sourceX[i];

				if (h[i] == 0.0)
				{
					return null;
				}
			}


			for (long i = 1; i + 1 <= countMinus1; i++)
			{
				c[i] = 3.0 * (h[i] * ((sourceY[i] - sourceY[i - 1]) / h[i - 1]) + h[i - 1] * ((sourceY[i + 1] - sourceY[i]) / h[i]));
			}

			// The end rows use three-point formulas over the first and last three knots, as in
			// CalcCoefficients.
			c[0] = ((h[0] + 2.0 * (sourceX[2] - sourceX[0])) * h[1] * ((sourceY[1] - sourceY[0]) / h[0]) + (System.Math.Pow(h[0], 2.0) * ((sourceY[2] - sourceY[1]) / h[1]))) / (sourceX[2] - sourceX[0]);

			c[N - 1] = (System.Math.Pow(h[countMinus1 - 1], 2.0) * ((sourceY[N - 2] - sourceY[N - 3]) / h[countMinus1 - 2]) + ((2.0 * (sourceX[N - 1] - sourceX[N - 3])) + h[countMinus1 - 1]) * h[countMinus1 - 2] * ((sourceY[N - 1] - sourceY[N - 2]) / h[countMinus1 - 1])) / (sourceX[N - 1] - sourceX[N - 3]);

			b[0] = h[1];
			r[0] = (sourceX[2] - sourceX[0]);

			b[N - 1] = h[countMinus1 - 2];
			a[N - 1] = (sourceX[N - 1] - sourceX[N - 3]);

			for (long i = 1; i < N - 1; i++)
			{
				b[i] = 2.0 * (h[i] + h[i - 1]);
				r[i] = h[i - 1];
				a[i] = h[i];
			}

			double m = 0.0;

			// The tridiagonal system is solved without pivoting. Forward elimination normalises
			// each row and clears the next row's sub-diagonal entry, then back substitution leaves
			// the knot slopes in c.
			for (long i = 0; i < N - 1; i++)
			{
				m = b[i];
				c[i] /= m;
				b[i] /= m;
				r[i] /= m;

				m = a[i + 1];
				c[i + 1] -= m * c[i];
				a[i + 1] -= m * b[i];
				b[i + 1] -= m * r[i];
			}

			c[N - 1] /= b[N - 1];
			b[N - 1] = 1.0;

			for (long i = N - 2; i >= 0; i--)
			{
				m = r[i];
				c[i] -= m * c[i + 1];
				r[i] -= m * b[i];
			}

			for (long i = 0; i < countMinus1; i++)
			{
				double tempC_i = ((sourceY[(i + 1)] - sourceY[i]) / System.Math.Pow(h[i], 2)) - (c[i] / h[i]);
				double tempC_Plus1_i = ((c[i + 1] / h[i]) - ((sourceY[(i + 1)] - sourceY[i]) / System.Math.Pow(h[i], 2)));

				coefs[0][i] = 6.0 * ((tempC_Plus1_i - tempC_i) / h[i]);
				coefs[1][i] = 2.0 * ((2.0 * tempC_i) - tempC_Plus1_i);
				coefs[2][i] = c[i];	//c0
				coefs[3][i] = sourceY[i];
			}

			double[] result = new double[newX.Length];

			// j walks newX only once: while newX[j] lies below knot i+1 it is evaluated on segment
			// i, and then the loop moves to the next segment. With knots 0,1,2,3 and newX
			// 0,0.5,...,3, the values 0 and 0.5 use segment 0, and 1 and 1.5 use segment 1.
			long j = 0;
			for (long i = 0; i < N - 1; i++)
			{
				double diff = 0;

				while ((j < newX.Length) && (newX[j] < sourceX[i + 1]))
				{
					diff = newX[j] - sourceX[i];
					result[j] = coefs[3][i] + diff * (coefs[2][i] + diff * (coefs[1][i] + diff * coefs[0][i] / 3) / 2);

					j++;

					if (j >= newX.Length)
					{
						break;
					}
				}

				if (j >= newX.Length)
				{
						break;
				}

			}

			// The final newX equals the last knot and is never below any knot, so no segment sets
			// it; it takes the last y here.
			result[result.Length - 1] = sourceY[N - 1];

			return result;
		}
	}
}
