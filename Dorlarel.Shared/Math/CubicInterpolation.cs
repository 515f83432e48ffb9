/*
 * Fits a piecewise cubic through sample points and evaluates it at single x values.
 * CalcCoefficients must return 0 before Interpolate is called, because it stores the samples, N
 * and the coefficient table that Interpolate reads. It solves a tridiagonal system for the slope
 * at each knot, then turns each interval's slopes and end values into derivative coefficients.
 */
using System;
using System.CodeDom.Compiler;

namespace Dorlarel.Shared.Math
{
	/// <summary>
	/// Не охота разбираться в IDL-метоже /cubic
	/// </summary>
	public class CubicInterpolation
	{
		double[] sourceX;
		double[] sourceY;

		long N;

		double[][] coefs = null;

		public CubicInterpolation()
		{
			
			
		}

		/// <summary>
		/// Returns -1 when the arrays differ in length or two neighbouring x values are equal, -2
		/// for three or fewer points, and 0 on success.
		/// </summary>
		public int CalcCoefficients(double[] sourceX,
			double[] sourceY)
		{
			N = sourceX.Length;

			if (sourceX.Length != sourceY.Length)
			{
				return -1;
			}

			if (sourceX.Length <= 3)
			{
				return -2;
			}
			
			this.sourceX = sourceX;
			this.sourceY = sourceY;

			long countMinus1 = N - 1;

			double[] h = new double[countMinus1];
			double[] c = new double[N];
			double[] a = new double[N];
			double[] b = new double[N];
			double[] r = new double[N];
			coefs = new double[4][];
			for (long i = 0; i < 4; i++)
			{
				coefs[i] = new double[countMinus1];
				
			}


			for (long i = 0; i + 1 <= countMinus1; i++)
			{
				h[i] = sourceX[i + 1] - sourceX[i];

				if (h[i] == 0.0)
				{
					return -1;
				}
			}


			for (long i = 1; i + 1 <= countMinus1; i++)
			{
				c[i] = 3.0 * (h[i] * ((sourceY[i] - sourceY[i - 1]) / h[i - 1]) + h[i - 1] * ((sourceY[i + 1] - sourceY[i]) / h[i]));
			}

			// The first and last rows use the first three and the last three knots instead of the
			// symmetric formula, so the system has one equation for every knot.
			c[0] = ((h[0] + 2.0 * (sourceX[2] - sourceX[0])) * h[1] * ((sourceY[1] - sourceY[0]) / h[0]) + (System.Math.Pow(h[0], 2.0) * ((sourceY[2] - sourceY[1]) / h[1]))) / (sourceX[2] - sourceX[0]);

			c[N - 1] = (System.Math.Pow(h[countMinus1 - 1], 2.0) * ((sourceY[N - 2] - sourceY[N - 3]) / h[countMinus1 - 2]) + ((2.0 * (sourceX[N - 1] - sourceX[N - 3])) + h[countMinus1 - 1]) * h[countMinus1 - 2] * ((sourceY[N - 1] - sourceY[N - 2]) / h[countMinus1 - 1])) / (sourceX[N - 1] - sourceX[N - 3]);

			b[0] = h[1];
			r[0] = (sourceX[2] - sourceX[0]);

			b[N - 1] = h[countMinus1 - 2];
			a[N - 1] = (sourceX[N - 1] - sourceX[N - 3]);

			for (long i = 1; i < N - 1; i++)
			{
				// Row i weighs the slope left of knot i by h[i] and the one right of it by h[i-1].
				b[i] = 2.0 * (h[i] + h[i - 1]);
				r[i] = h[i - 1];
				a[i] = h[i];
			}

			double m = 0.0;

			// In the forward sweep each row is scaled so its diagonal is 1, and a multiple of it
			// is subtracted from the next row to clear that row's sub-diagonal entry a.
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

			// Back substitution leaves c holding the slope at each knot.
			for (long i = N - 2; i >= 0; i--)
			{
				m = r[i];
				c[i] -= m * c[i + 1];
				r[i] -= m * b[i];
			}

			// Each of the N-1 segments i gets four coefficients, the third, second and first
			// derivatives and the value at sourceX[i], evaluated in d = x - sourceX[i] by the
			// nested form in Interpolate.
			for (long i = 0; i < countMinus1; i++)
			{
				// With s the secant slope (y[i+1]-y[i])/h[i], these two values are (s - c[i])/h[i]
				// and (c[i+1] - s)/h[i].
				double tempC_i = ((sourceY[(i + 1)] - sourceY[i]) / System.Math.Pow(h[i], 2)) - (c[i] / h[i]);
				double tempC_Plus1_i = ((c[i + 1] / h[i]) - ((sourceY[(i + 1)] - sourceY[i]) / System.Math.Pow(h[i], 2)));

				coefs[0][i] = 6.0 * ((tempC_Plus1_i - tempC_i) / h[i]);
				coefs[1][i] = 2.0 * ((2.0 * tempC_i) - tempC_Plus1_i);
				coefs[2][i] = c[i];	//c0
				coefs[3][i] = sourceY[i];
			}

			

			return 0;
		}

		public double Interpolate(double newX)
		{
			double result = 0;

			for (long i = 0; i < N; i++)
			{
				if (newX == sourceX[i])
				{
					return sourceY[i];
				}
			}

			double diff = 0;
			// Points outside the range extend an end segment. With knots 0,1,2,3, x = -0.5 uses d
			// = -0.5 on segment 0, and x = 4 uses d = 2 on segment 2.
			if (newX < sourceX[0])
			{
				diff = (newX - sourceX[0]);
				result = coefs[3][0] + diff * (coefs[2][0] + diff * (coefs[1][0] + diff * coefs[0][0] / 3) / 2);
				return result;
			}

			// Points right of the range extend the last segment's polynomial, measured from its
			// start.
			if (newX > sourceX[N-1])
			{
				diff = (newX - sourceX[N - 2]);
				result = coefs[3][N-2] + diff * (coefs[2][N-2] + diff * (coefs[1][N-2] + diff * coefs[0][N-2] / 3) / 2);
				return result;
			}

			// The scan stops at the first knot above newX, which picks the enclosing interval when
			// sourceX is ascending. With knots 0,1,2,3, x = 1.5 uses segment 1 with d = 0.5.
			for (long i = 0; i < N-1; i++)
			{
				if (newX < sourceX[i+1])
				{
					diff = (newX - sourceX[i]);
					result = coefs[3][i] + diff * (coefs[2][i] + diff * (coefs[1][i] + diff * coefs[0][i] / 3) / 2);
					break;
				}
			}

			return result;
		}
	}
}
