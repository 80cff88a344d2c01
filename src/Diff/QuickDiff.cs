/*
 * Finds runs of equal elements shared by two lists using a rolling polynomial hash, then merges
 * neighbouring runs. FindMatches hashes fixed, non-overlapping windows of the left list, slides a
 * window across the right list, and confirms every hash hit element by element before yielding a
 * Match. ConsolidateMatches joins matches that continue one another on both sides. Hasher supplies
 * both the full and the rolling hash, which must agree for lookups to hit.
 */
using System;
using System.Collections.Generic;

namespace PeldaDex.Common.Diff
{
    public class QuickDiff<T>
    {
        /// <summary>
        /// Finds all (unconsolidated) matches using the given toInt, equals and window size.
        /// </summary>
        public virtual IEnumerable<Match> FindMatches(IReadOnlyList<T> left, IReadOnlyList<T> right, CommonTypes.Func<int, T> toInt, CommonTypes.Func<bool, T, T> equals, int windowSize, Progress.CancelContext cancel)
        {
            // Nothing is yielded unless right is strictly longer than windowSize; being an
            // iterator, no work starts until enumeration.
            if (right.Count > windowSize)
            {
                Dictionary<long, int> hashToPosition = new Dictionary<long, int>();
                Hasher h = new Hasher(toInt, windowSize);

                // Left windows start every windowSize items: with windowSize 4 and 10 items they
                // start at 0 and 4, and the last 2 items are never indexed. A later window with an
                // equal hash overwrites the earlier entry.
                for (int i = 0, count = left.Count; i <= count - windowSize; i += windowSize)
                {
                    hashToPosition[h.Hash(left, i + windowSize)] = i;
                }

                // position is the exclusive end of the current right window, which spans position
                // - windowSize up to position.
                long hash = h.Hash(right, windowSize);
                for (int position = windowSize, rightCount = right.Count; position < rightCount; )
                {
                    if (hashToPosition.ContainsKey(hash))
                    {
                        int foundLeftPosition = hashToPosition[hash];
                        int foundRightPosition = position - windowSize;
                        // Different windows can share a hash, so a hit counts only after every
                        // element is compared.
                        if (Equals(left, foundLeftPosition, right, foundRightPosition, windowSize, equals))
                        {
                            yield return new Match(foundLeftPosition, foundRightPosition, windowSize);

                            // After a match the scan skips a whole window, so right-side matches
                            // never overlap, and the hash is rebuilt for the new window.
                            if ((position += windowSize) >= rightCount)
                            {
                                yield break;
                            }
                            hash = h.Hash(right, position);
                            continue;
                        }
                    }
                    // Cancellation is checked only when the window slides by one.
                    if (cancel != null && cancel.IsCanceled)
                    {
                        throw new OperationCanceledException();
                    }
                    // Slides one step, dropping right[position - windowSize] and adding
                    // right[position].
                    hash = h.UpdateHash(hash, right[position - windowSize], right[position]);
                    position++;
                }
            }
        }
        
        /// <summary>
        /// Compares length pairs from the two start indexes and returns false at the first pair the
        /// equals delegate rejects.
        /// </summary>
        private static bool Equals(IReadOnlyList<T> left, int leftStart, IReadOnlyList<T> right, int rightStart, int length, CommonTypes.Func<bool, T, T> equals)
        {
            for (int i = leftStart, end = leftStart + length; i < end; )
            {
                if (!equals(left[i++], right[rightStart++]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Joins a match to the previous one when it starts exactly where that one ends on both
        /// sides: (left 0, right 10, length 4) then (4, 14, 4) yields (0, 10, 8). Only neighbours
        /// in input order are compared.
        /// </summary>
        public virtual IEnumerable<Match> ConsolidateMatches(IEnumerable<Match> matches)
        {
            Match current = null;
            using (IEnumerator<Match> e = matches.GetEnumerator())
            {
                while (e.MoveNext())
                {
                    Match next = e.Current;
                    if (current != null)
                    {
                        if (current.RightPosition + current.Length == next.RightPosition && current.LeftPosition + current.Length == next.LeftPosition)
                        {
                            current = new Match(current.LeftPosition, current.RightPosition, current.Length + next.Length);
                            continue;
                        }
                        else
                        {
                            yield return current;
                        }
                    }
                    current = next;
                }
                if (current != null)
                {
                    yield return current;
                }
            }
        }

        /// <summary>
        /// Length elements that are equal starting at LeftPosition in the left list and at
        /// RightPosition in the right list.
        /// </summary>
        public class Match
        {
            public Match(int leftPosition, int rightPosition, int length)
            {
                this.LeftPosition = leftPosition;
                this.RightPosition = rightPosition;
                this.Length = length;
            }

            public int LeftPosition
            {
                get;
                private set;
            }

            public int RightPosition
            {
                get;
                private set;
            }

            public int Length
            {
                get;
                private set;
            }

            public override string ToString()
            {
                return string.Format("LeftPosition: {0:x}, RightPosition: {1:x}, Length: {2:x}", LeftPosition, RightPosition, Length);
            }
        }

        private class Hasher
        {
            // Multipliers chosen based on thorough search:
            // http://primes.utm.edu/curios/includes/primetest.php?n=1191455240147761
            private const long PrimeBase = 257;         // Powers of this prime number are used as multipliers when computing hash
            private const long PrimeMod = 1000000007;   // This prime is used as the modulus for computing hash

            private CommonTypes.Func<int, T> toInt;
            private readonly int windowSize;
            private long power;

            public Hasher(CommonTypes.Func<int, T> toInt, int windowSize)
            {
                this.toInt = toInt;
                this.windowSize = windowSize;

                // Init the constant multiplier that was used in computing hash for the big sequence
                // If the each hash component multiplier was x^3, this will be set to x^(3*window)
                // In the simple case where each represents one specific prime, then the previous value x^window
                power = 1;
                for (int i = 0; i < windowSize; i++)
                {
                    power = power * PrimeBase % PrimeMod;
                }
            }

            /// <summary>
            /// Hashes the windowSize items just before windowEnd as a base-257 polynomial, reducing
            /// modulo PrimeMod each step, so the oldest item has the highest power.
            /// </summary>
            public long Hash(IReadOnlyList<T> list, int windowEnd)
            {
                int start = windowEnd - windowSize;
                long hash = 0;
                for (int position = start; position < windowEnd; position++)
                {
                    hash = (hash * PrimeBase + toInt(list[position])) % PrimeMod;
                }
                return hash;
            }

            /// <summary>
            /// Once the hash is multiplied by PrimeBase, the outgoing item carries PrimeBase to the
            /// windowSize, which is power, so subtracting power times it removes it.
            /// </summary>
            public long UpdateHash(long hash, T remove, T add)
            {
                // Add new component
                hash = (hash * PrimeBase + toInt(add)) % PrimeMod;

                // Remove old component (needs to multiply by the same amount on the input side)
                hash -= (power * toInt(remove)) % PrimeMod;

                if (hash < 0) // Remove may have left a negative number over - fix it
                {
                    hash += PrimeMod;
                }

                return hash;
            }
        }
    }
}
