/*
 * Produces a fixed number of retry delays whose base values follow the Fibonacci sequence 1, 1, 2,
 * 3, 5, and so on, scaled to add up to a given total. Each delay is jittered by a random amount.
 * The bases and the random generator are built lazily on the first NextRetry call and kept
 * afterwards. Reset only rewinds the index, so later calls reuse the same bases. Once the index
 * reaches the retry count, NextRetry reports false with a zero delay.
 */
using System;

namespace RAMInstallCommon
{
    public class RetryInterval
    {
        private Random _rng;
        private double[] _baseRetryIntervals;
        private int _totalRetryCount;
        private double _totalRetryMilliseconds;
        private double _randomnessFactor;
        private int _currentRetryIndex;

        /// <summary>
        /// The default randomness factor of 0.1 jitters each base by up to about 5% either way.
        /// </summary>
        public RetryInterval(int totalRetries, TimeSpan totalRetryInterval)
            : this(totalRetries, totalRetryInterval, 0.1)
        {

        }

        public RetryInterval(int totalRetries, TimeSpan totalRetryInterval, double randomnessFactor)
        {
            _totalRetryCount = totalRetries;
            _randomnessFactor = randomnessFactor;
            _totalRetryMilliseconds = totalRetryInterval.TotalMilliseconds;
        }

        public void Reset()
        {
            _currentRetryIndex = 0;
        }

        /// <summary>
        /// Returns true with the next delay while retries remain. A retry count of zero or less
        /// makes the first call return false.
        /// </summary>
        public bool NextRetry(out double retryIntervalInMilliseconds)
        {
            if (_currentRetryIndex < _totalRetryCount)
            {
                if (_baseRetryIntervals == null)
                {
                    ComputeBaseIntervals(_totalRetryCount, _totalRetryMilliseconds);
                }

                retryIntervalInMilliseconds = ApplyRandomnessFactor(_baseRetryIntervals[_currentRetryIndex]);
                _currentRetryIndex++;
                return true;
            }
            else
            {
                retryIntervalInMilliseconds = 0;
                return false;
            }
        }

        public bool NextRetry(out TimeSpan retryInterval)
        {
            double milliseconds;
            bool returnValue = NextRetry(out milliseconds);
            // On false the delay is zero.
            retryInterval = TimeSpan.FromMilliseconds(milliseconds);
            return returnValue;
        }

        private double ApplyRandomnessFactor(double timeout)
        {
            // Half the factor goes to each side. A 10000 ms base with factor 0.1 gives a spread of
            // 500, and Random.Next's exclusive upper bound yields an offset from -500 to 499. _rng
            // exists here because ComputeBaseIntervals always runs first.
            int randomExtraMilliseconds = (int)(timeout * _randomnessFactor * 0.5);
            int randomNumber = _rng.Next(-randomExtraMilliseconds, randomExtraMilliseconds);
            return timeout + randomNumber;
        }

        private void ComputeBaseIntervals(int count, double totalTimeInMilliseconds)
        {
            _rng = new Random();

            int fibonacciSequenceSum;
            int[] fibonacciSequence = ComputeFibonacciSequence(count, out fibonacciSequenceSum);

            _baseRetryIntervals = new double[count];

            // Each base is its Fibonacci number's share of the total, rounded. For 3 retries over
            // 10000 ms the sequence is 1, 1, 2 (sum 4), so the coefficient is 2500 and the bases
            // are 2500, 2500 and 5000.
            double base_interval_coefficient = totalTimeInMilliseconds / fibonacciSequenceSum;
            for (int i = 0; i < count; i++)
            {
                _baseRetryIntervals[i] = Math.Round((base_interval_coefficient * fibonacciSequence[i]));
            }
        }

        // This code is not using an optimized fibonacci sequence implementation because we want to compute
        // a limited number of elements and we don't want to cache the pre-computed numbers
        private int[] ComputeFibonacciSequence(int count, out int sequenceSum)
        {
            int[] fibonacciNumbers = new int[count];

            // Starting from -1 and 1 makes the first step produce 0, which the positivity check
            // drops. That is why the loop runs count + 1 times yet fills exactly count slots.
            int fibonacci_1 = -1;
            int fibonacci_2 = 1;
            sequenceSum = 0;
            int fibonacciNumbersIndex = 0;
            for (int i = 0; i <= count; i++)
            {
                int n = fibonacci_2 + fibonacci_1;
                fibonacci_1 = fibonacci_2;
                fibonacci_2 = n;

                if (fibonacci_2 > 0)
                {
                    fibonacciNumbers[fibonacciNumbersIndex++] = fibonacci_2;
                    sequenceSum += fibonacci_2;
                }
            }

            return fibonacciNumbers;
        }
    }
}
