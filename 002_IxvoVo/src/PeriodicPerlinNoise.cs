using UnityEngine;


public class PeriodicPerlinNoise
{
	private int[] perm;
	private Vector2[] dirs;
	private const float TWOPI = (float)(System.Math.PI * 2.0);

	// maximum allwed period is, well... the maximum period value
	public PeriodicPerlinNoise(int maximumPeriod)
	{
		// Doubled length lets a lookup index up to twice maximumPeriod without wrapping.
		perm = new int[maximumPeriod * 2];

		// fill array with numbers 0 to maximumPeriod-1
		for (int i = 0; i < maximumPeriod; i++)
		{
			perm[i] = i;
		}
		// perform one swap for each number
		for (int i = 0; i < maximumPeriod; i++)
		{
			// Range with int arguments excludes the upper bound, so the result stays in
			// i..maximumPeriod-1, which gives an unbiased shuffle.
			int someIndex = UnityEngine.Random.Range(i, maximumPeriod);
			int temp = perm[i];
			perm[i] = perm[someIndex];
			perm[someIndex] = temp;
		}
		// set all remaining numbers in the array
		for (int i = 0; i < maximumPeriod; i++)
		{
			perm[i + maximumPeriod] = perm[i];
		}

		// calculate directions for Perlin values to be clockwise along the unit circle
		// basically equally spaced clockwise from i=0 to i=maximumPeriod-1
		float angle = 0f;
		dirs = new Vector2[maximumPeriod];
		for (int i = 0; i < maximumPeriod; i++)
		{
			dirs[i] = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
			angle += TWOPI / maximumPeriod;
		}
	}


	public float getNoise(float x, float y, int period)
	{
		// Sums the contributions of the four grid corners around (x, y).
		return surflet(fastfloor(x), fastfloor(y), x, y, period) +
				surflet(fastfloor(x) + 1, fastfloor(y), x, y, period) +
				surflet(fastfloor(x), fastfloor(y) + 1, x, y, period) +
				surflet(fastfloor(x) + 1, fastfloor(y) + 1, x, y, period);
	}

	/** Calculate terrain layers with different frequency and amplitude for a given x and y */
	public float getLayeredNoise(float x, float y, int period, float[] scaleFactors, float[] weights)
	{
		float val = 0f;
		for (int i = 0; i < scaleFactors.Length && i < weights.Length; ++i)
		{
			// period must not exceed maximumPeriod, and each scaled period must stay at least 1,
			// or the modulo below divides by zero.
			val += weights[i] * this.getNoise(x / scaleFactors[i], y / scaleFactors[i], (int)(period / scaleFactors[i]));
		}
		return val;
	}

	/** Fractional noise. */
	public float getOctaveLayeredNoise(float x, float y, int period, int numOctaves, float lacunarity, /** noise frequency multiplier */ float gain /** noise amplitude multiplier */)
	{
		float val = 0;
		float amp = 1f;
		float scaleFactor = 1f;
		for (int i = 0; i < numOctaves; ++i)
		{
			val += amp * this.getNoise(x * scaleFactor, y * scaleFactor, (int)(period * scaleFactor));
			amp *= gain;

			// we defined scaleFactor = 1/scale, but we want to increment by 2^i/scale
			scaleFactor *= lacunarity;
			// Capped so the scaled period never exceeds the permutation size.
			if (period * scaleFactor > perm.Length)
			{
				scaleFactor = perm.Length / (float)period;
			}
		}
		return val;
	}

	/** Calculate Vector noise between 0 and 1.
	 */
	public Vector2 getVectorNoise(float x, float y, int period)
	{
		return surfletVector(fastfloor(x), fastfloor(y), x, y, period) +
				surfletVector(fastfloor(x) + 1, fastfloor(y), x, y, period) +
				surfletVector(fastfloor(x), fastfloor(y) + 1, x, y, period) +
				surfletVector(fastfloor(x) + 1, fastfloor(y) + 1, x, y, period);
	}

	private int fastfloor(float x)
	{
		int xi = (int)x;
		// Plain casting truncates toward zero; this rounds negatives down, e.g. -0.5 gives -1.
		return x < xi ? xi - 1 : xi;
	}

	private float surflet(int gridX, int gridY, float x, float y, int period)
	{
		float distX = Mathf.Abs(x - gridX);
		float distY = Mathf.Abs(y - gridY);
		// This is 1 - (6d^5 - 15d^4 + 10d^3): 1 at the corner, 0 at distance 1, with flat slope at
		// both ends.
		float polyX = 1f - 6f * Mathf.Pow(distX, 5f) + 15f * Mathf.Pow(distX, 4f) - 10f * Mathf.Pow(distX, 3f);
		float polyY = 1f - 6f * Mathf.Pow(distY, 5f) + 15f * Mathf.Pow(distY, 4f) - 10f * Mathf.Pow(distY, 3f);
		// Wrapping both grid coordinates by period makes the noise repeat every period units;
		// negative coordinates wrap to non-negative indices here.
		int hashed = perm[((perm[(gridX % period + period) % period] + gridY) % period + period) % period];
		float grad = (x - gridX) * dirs[hashed][0] + (y - gridY) * dirs[hashed][1];
		return polyX * polyY * grad;
	}

	private Vector2 surfletVector(int gridX, int gridY, float x, float y, int period)
	{
		float distX = Mathf.Abs(x - gridX);
		float distY = Mathf.Abs(y - gridY);
		float polyX = (float)(1 - 6 * Mathf.Pow(distX, 5) + 15 * Mathf.Pow(distX, 4) - 10 * Mathf.Pow(distX, 3));
		float polyY = (float)(1 - 6 * Mathf.Pow(distY, 5) + 15 * Mathf.Pow(distY, 4) - 10 * Mathf.Pow(distY, 3));
		float grad = (x - gridX + (y - gridY))*polyX*polyY;
		
		int hashed = perm[perm[(gridX % period + period) % period] + (gridY % period + period) % period];

		return dirs[hashed] * grad;
	}
}
