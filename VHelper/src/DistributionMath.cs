/*
 * The Student t quantile that the calibration report's sample-size check and the travel-time
 * variation report call. The two-sided tail probability of |T| > t with n degrees of freedom is
 * the regularized incomplete beta I_x(n/2, 1/2) at x = n / (n + t²); the quantile is found by
 * bisection on x and turned back into t.
 */
using System;

internal static class DistributionMath
{
    /// <summary>
    /// The two-sided critical value: the t with P(|T| &gt; t) = alpha for the given degrees of
    /// freedom, so alpha 0.05 with 9 degrees of freedom gives about 2.262. Gives NaN when alpha is
    /// not strictly between 0 and 1 or there is less than one degree of freedom.
    /// </summary>
    internal static double InverseStudentT(double alpha, int degreesOfFreedom)
    {
        if (!(alpha > 0 && alpha < 1) || degreesOfFreedom < 1)
            return double.NaN;

        double n = degreesOfFreedom;
        double low = 0;
        double high = 1;
        // I_x grows with x from 0 to 1; 200 halvings pin x far below double precision.
        for (int step = 0; step < 200 && high - low > 1e-300; step++)
        {
            double middle = (low + high) / 2;
            if (RegularizedBeta(middle, n / 2, 0.5) < alpha)
                low = middle;
            else
                high = middle;
        }

        double x = (low + high) / 2;
        return Math.Sqrt(n * (1 - x) / x);
    }

    /// <summary>
    /// I_x(a, b) by its continued fraction, taken directly or through the symmetry
    /// I_x(a, b) = 1 - I_{1-x}(b, a), whichever converges faster.
    /// </summary>
    private static double RegularizedBeta(double x, double a, double b)
    {
        if (x <= 0)
            return 0;
        if (x >= 1)
            return 1;

        double front = Math.Exp(LogGamma(a + b) - LogGamma(a) - LogGamma(b) + a * Math.Log(x) + b * Math.Log(1 - x));
        if (x < (a + 1) / (a + b + 2))
            return front * BetaContinuedFraction(x, a, b) / a;
        return 1 - front * BetaContinuedFraction(1 - x, b, a) / b;
    }

    /// <summary>
    /// Lentz's evaluation of the incomplete beta continued fraction.
    /// </summary>
    private static double BetaContinuedFraction(double x, double a, double b)
    {
        const double tiny = 1e-300;
        double c = 1;
        double d = 1 - (a + b) * x / (a + 1);
        if (Math.Abs(d) < tiny)
            d = tiny;
        d = 1 / d;
        double result = d;
        for (int m = 1; m <= 500; m++)
        {
            int m2 = 2 * m;
            double term = m * (b - m) * x / ((a + m2 - 1) * (a + m2));
            d = 1 + term * d;
            if (Math.Abs(d) < tiny)
                d = tiny;
            c = 1 + term / c;
            if (Math.Abs(c) < tiny)
                c = tiny;
            d = 1 / d;
            result *= d * c;

            term = -(a + m) * (a + b + m) * x / ((a + m2) * (a + m2 + 1));
            d = 1 + term * d;
            if (Math.Abs(d) < tiny)
                d = tiny;
            c = 1 + term / c;
            if (Math.Abs(c) < tiny)
                c = tiny;
            d = 1 / d;
            double delta = d * c;
            result *= delta;
            if (Math.Abs(delta - 1) < 1e-15)
                break;
        }

        return result;
    }

    /// <summary>
    /// ln Γ(z) for z &gt; 0 by the Lanczos approximation (g = 7, nine coefficients).
    /// </summary>
    private static double LogGamma(double z)
    {
        double[] coefficients =
        {
            0.99999999999980993, 676.5203681218851, -1259.1392167224028, 771.32342877765313,
            -176.61502916214059, 12.507343278686905, -0.13857109526572012, 9.9843695780195716e-6,
            1.5056327351493116e-7
        };
        if (z < 0.5)
            return Math.Log(Math.PI / Math.Sin(Math.PI * z)) - LogGamma(1 - z);

        z -= 1;
        double sum = coefficients[0];
        for (int i = 1; i < coefficients.Length; i++)
            sum += coefficients[i] / (z + i);
        double t = z + 7.5;
        return 0.5 * Math.Log(2 * Math.PI) + (z + 0.5) * Math.Log(t) - t + Math.Log(sum);
    }
}
