/*
 * Pairs two values of possibly different types in public fields, which stay writable after
 * construction.
 */
using System.Web;

namespace CyteTor.VALROVAN.LORRILIA.Models
{
    public class Two<T1, T2>
    {
        public T1 First;
        public T2 Second;

        public Two(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

    }
}
