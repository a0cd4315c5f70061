/*
 * Copies parts of any IList into new object arrays. Prefix, WithoutPrefix, Suffix and
 * WithoutSuffix all compute a start and a length and defer to Sublist. Sublist uses Array.Copy for
 * real arrays and indexing for other lists. Append2 joins two sequences into a new array, in
 * non-generic and generic forms.
 */
using System;
using System.Collections;

namespace Meta
{
    public abstract class SequenceUtils
    {
        public static object[] Sublist(IList sequence, int start, int sublistLength)
        {
            object[] arr = new object[sublistLength];

            // Arrays take the Array.Copy fast path, and other ILists are copied element by
            // element. Both paths need start + sublistLength to be within the list's count.
            System.Array arrSeq = sequence as System.Array;

            if (arrSeq == null)
                for (int i = 0; i < sublistLength; i++)
                    arr[i] = sequence[i + start];
            else
                System.Array.Copy(arrSeq, start, arr, 0, sublistLength);
            return arr;
        }

        public static object[] Prefix(IList sequence, int n)
        {
            return Sublist(sequence, 0, n);
        }

        public static object[] WithoutPrefix(IList sequence, int n)
        {
            // Example: with a count of 5 and n = 2, the result holds elements 2, 3 and 4.
            return Sublist(sequence, n, sequence.Count - n);
        }

        public static object[] Suffix(IList sequence, int n)
        {
            // Example: with a count of 5 and n = 2, the result holds elements 3 and 4. An n larger
            // than the count gives a negative start.
            return Sublist(sequence, sequence.Count - n, n);
        }

        public static object[] WithoutSuffix(IList sequence, int n)
        {
            return Sublist(sequence, 0, sequence.Count - n);
        }

        public static object[] Append2(IList seq1, IList seq2)
        {
            object[] arr = new object[seq1.Count + seq2.Count];
            // seq2 is placed right after seq1's elements, so the result keeps both orders.
            seq1.CopyTo(arr, 0);
            seq2.CopyTo(arr, seq1.Count);
            return arr;
        }

        public static T[] Append2<T>(T[] seq1, T[] seq2)
        {
            T[] arr = new T[seq1.Length + seq2.Length];
            seq1.CopyTo(arr, 0);
            seq2.CopyTo(arr, seq1.Length);
            return arr;
        }

        public static int IndexOf(object ilst, object ob)
        {
            // The argument is typed object and cast, so anything that is not an IList throws
            // InvalidCastException.
            return ((IList) ilst).IndexOf(ob);
        }
    }					    
}
