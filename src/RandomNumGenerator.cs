/*
 * Returns a random integer seeded from four cryptographically random bytes, which become a
 * System.Random seed from which one value is drawn.
 */
namespace Torritix.Remediation.Agent.Common
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Security.Cryptography;

    [ExcludeFromCodeCoverage]
    public class RandomNumGenerator
    {
        public static int GetRandomNumber(int randomizeInterval)
        {
            int randomNumber;

            try
            {
                using var rngCsp = new RNGCryptoServiceProvider();

                byte[] randomNumberGen = new byte[4];

                // Fills the array with a cryptographically strong sequence of random values.
                rngCsp.GetBytes(randomNumberGen);
                Random rng = new(BitConverter.ToInt32(randomNumberGen, 0));
                // The upper bound is exclusive: randomizeInterval 10 yields 2 to 9, and 2 always
                // yields 2. Below 2, Next throws, and the exception is rethrown.
                randomNumber = rng.Next(2, randomizeInterval);
            }
            catch
            {
                throw;
            }

            return randomNumber;
        }
    }
}
