/*
 * Stable merge sort for List<T> by a Comparison delegate. The helper copies each half with
 * GetRange, sorts the halves recursively and merges them into a new list. MergeSort then copies
 * the result back, so the caller's own list ends up sorted.
 */
using System.Collections.Generic;

namespace Rennora.Utility
{
    public static class SortUtils
    {
        public static void MergeSort<T>(List<T> list, System.Comparison<T> comparison)
        {
            List<T> OrderedList = InternalMergeSort(list, comparison);

            // Lists of zero or one item come back as the same object and need no copy.
            if (!ReferenceEquals(OrderedList, list))
            {
                list.Clear();
                list.AddRange(OrderedList);
            }
        }

        static private List<T> InternalMergeSort<T>(List<T> originalList, System.Comparison<T> comparison)
        {
            if (originalList.Count <= 1)
            {
                return originalList;
            }

            List<T> returnList = new List<T>();
            // Example: 5 items split at 2, into halves of 2 and 3.
            int splitInd = originalList.Count / 2;

            List<T> firstHalf = originalList.GetRange(0, splitInd);
            List<T> secondHalf = originalList.GetRange(splitInd, originalList.Count - splitInd);

            firstHalf = InternalMergeSort(firstHalf, comparison);
            secondHalf = InternalMergeSort(secondHalf, comparison);

            int i = 0;
            int j = 0;
            for (int k = 0; k < firstHalf.Count + secondHalf.Count; k++)
            {
                // Once a half runs out, the other supplies the rest.
                if (i == firstHalf.Count)
                {
                    returnList.Add(secondHalf[j]);
                    j++;
                }
                else if (j == secondHalf.Count)
                {
                    returnList.Add(firstHalf[i]);
                    i++;
                }
                else if (comparison(firstHalf[i], secondHalf[j]) <= 0)
                {
                    returnList.Add(firstHalf[i]);
                    i++;
                }
                else
                {
                    returnList.Add(secondHalf[j]);
                    j++;
                }
            }

            return returnList;
        }
    }
}
