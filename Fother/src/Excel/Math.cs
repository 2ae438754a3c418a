/*
 * Computes factorials by folding a multiplying function over the integers 1 to n, starting from a
 * seed of 1. Fact and Factorial run the same fold, each with its own reducer class, and both use
 * checked multiplication. A result past int.MaxValue throws an OverflowException instead of
 * wrapping; 12! (479001600) fits, and 13! is the first that throws.
 */
namespace Fother.Excel
{
    using Microsoft.FSharp.Core;
    using System;

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Math
    {
        public static int Fact(int number)
        {
            // ToList evaluates the whole range before the fold runs. For example, Fact(4) folds
            // 1*1*2*3*4 = 24. If number is zero or negative, the range is empty and the seed 1 is
            // returned.
            return Microsoft.FSharp.Collections.SeqModule.Fold<int, int>(new FactReducer(), 1, Microsoft.FSharp.Collections.SeqModule.ToList<int>(Microsoft.FSharp.Core.Operators.CreateSequence<int>(Microsoft.FSharp.Core.Operators.OperatorIntrinsics.RangeInt32(1, 1, number))));
        }

        internal static int Factorial(int n)
        {
            return Microsoft.FSharp.Collections.SeqModule.Fold<int, int>(new FactorialReducer(), 1, Microsoft.FSharp.Collections.SeqModule.ToList<int>(Microsoft.FSharp.Core.Operators.CreateSequence<int>(Microsoft.FSharp.Core.Operators.OperatorIntrinsics.RangeInt32(1, 1, n))));
        }

        [Serializable]
        internal class FactReducer : OptimizedClosures.FSharpFunc<int, int, int>
        {
            internal FactReducer()
            {
            }

            public override int Invoke(int x, int y)
            {
                // The checked context raises OverflowException on overflow, so a large input fails
                // loudly instead of returning a wrapped product.
                return checked(x * y);
            }
        }

        [Serializable]
        internal class AdditionReducer : OptimizedClosures.FSharpFunc<int, int, int>
        {
            internal AdditionReducer()
            {
            }

            public override int Invoke(int x, int y)
            {
                return (x + y);
            }
        }

        [Serializable]
        internal class SubtractionReducer : OptimizedClosures.FSharpFunc<int, int, int>
        {
            internal SubtractionReducer()
            {
            }

            public override int Invoke(int x, int y)
            {
                // The fold passes the accumulator as x and the element as y, so this subtracts
                // each element from the running total.
                return (x - y);
            }
        }

        [Serializable]
        internal class FactorialReducer : OptimizedClosures.FSharpFunc<int, int, int>
        {
            internal FactorialReducer()
            {
            }

            public override int Invoke(int x, int y)
            {
                return checked(x * y);
            }
        }

        [Serializable]
        internal class MultiplyReducer : OptimizedClosures.FSharpFunc<int, int, int>
        {
            internal MultiplyReducer()
            {
            }

            public override int Invoke(int x, int y)
            {
                // This has no checked context, so an overflowing product wraps silently, unlike
                // FactReducer.
                return (x * y);
            }
        }
    }
}
