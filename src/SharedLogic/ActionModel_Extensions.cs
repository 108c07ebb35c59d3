/*
 * Adds wrap-around stepping through the declared values of any enum type.
 */
namespace BrassInternals
{
    using System;

    public static class Extensions
    {
        /// <summary>
        /// Steps by position in Enum.GetValues order. For values A, B, C, C.Next() gives A. A value
        /// not defined in the enum has index -1, so Next returns the first value.
        /// </summary>
        public static T Next<T>(this T src) where T : struct
        {
            if (!typeof(T).IsEnum) throw new ArgumentException(String.Format("Argumnent {0} is not an Enum", typeof(T).FullName));

            T[] Arr = (T[])Enum.GetValues(src.GetType());
            int j = Array.IndexOf<T>(Arr, src) + 1;
            return (Arr.Length == j) ? Arr[0] : Arr[j];
        }

        /// <summary>
        /// For values A, B, C, A.Prev() wraps to C by taking the last array element.
        /// </summary>
        public static T Prev<T>(this T src) where T : struct
        {
            if (!typeof(T).IsEnum) throw new ArgumentException(String.Format("Argumnent {0} is not an Enum", typeof(T).FullName));

            T[] Arr = (T[])Enum.GetValues(src.GetType());
            int j = Array.IndexOf<T>(Arr, src) - 1;
            return (j == -1) ? Arr[Arr.Length - 1] : Arr[j];
        }
    }
}
