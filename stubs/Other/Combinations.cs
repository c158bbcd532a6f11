// Stand-in for the Facet.Combinatorics library: Combinations<T>, every k-subset in lexicographic index order, produced lazily.
using System.Collections;
using System.Collections.Generic;

namespace Facet.Combinatorics
{
    public class Combinations<T> : IEnumerable<IList<T>>
    {
        private readonly List<T> values;
        private readonly int k;

        /// <summary>
        /// Takes no GenerateOption, so only combinations without repetition exist here;
        /// Facet.Combinatorics also accepts GenerateOption.WithRepetition.
        /// </summary>
        public Combinations(IList<T> values, int lowerIndex)
        {
            this.values = new List<T>(values);
            k = lowerIndex;
        }

        // n choose k
        public long Count
        {
            get
            {
                int n = values.Count;
                if (k < 0 || k > n)
                {
                    return 0;
                }
                long count = 1;
                for (int i = 0; i < k; i++)
                {
                    count = count * (n - i) / (i + 1);
                }
                return count;
            }
        }

        public IEnumerator<IList<T>> GetEnumerator()
        {
            int n = values.Count;
            if (k < 0 || k > n)
            {
                yield break;
            }
            int[] index = new int[k];
            for (int i = 0; i < k; i++)
            {
                index[i] = i;
            }
            while (true)
            {
                var subset = new List<T>(k);
                foreach (int i in index)
                {
                    subset.Add(values[i]);
                }
                yield return subset;
                int j = k - 1;
                while (j >= 0 && index[j] == n - k + j)
                {
                    j--;
                }
                if (j < 0)
                {
                    yield break;
                }
                index[j]++;
                for (int m = j + 1; m < k; m++)
                {
                    index[m] = index[m - 1] + 1;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
