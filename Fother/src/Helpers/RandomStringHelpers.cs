/*
 * Supplies the pieces that Utils.GenerateRandomString chains together. RandomIndexSequence is a
 * lazy sequence that yields one random index per position. AlphabetLookup turns each index into a
 * character, and CharAppender folds those characters into a string. RandomIndexSequence is a
 * resumable state machine over an inner range enumerator that it owns and disposes when it
 * finishes or is closed.
 */
namespace Helpers
{
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Core.CompilerServices;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    internal static class RandomStringHelpers
    {
        [Serializable]
        internal class CharAppender : OptimizedClosures.FSharpFunc<string, char, string>
        {
            internal CharAppender()
            {
            }

            /// <summary>
            /// The character is added on the right, so the finished string keeps the order in which
            /// values were drawn.
            /// </summary>
            public override string Invoke(string accumulator, char character)
            {
                return (accumulator + character);
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class RandomIndexSequence : GeneratedSequenceBase<int>
        {
            public int length;
            public Random rgen;
            public int alphabetLength;
            public int Index;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<int> @enum;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int State;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int current;

            public RandomIndexSequence(int length, Random rgen, int alphabetLength, int index, IEnumerator<int> @enum, int state, int current)
            {
                this.length = length;
                this.rgen = rgen;
                this.alphabetLength = alphabetLength;
                this.Index = index;
                this.@enum = @enum;
                this.State = state;
                this.current = current;
            }

            /// <summary>
            /// Returns 1 when current holds a new value and 0 when the sequence has ended. For
            /// length 2, the first call creates the enumerator over 0..1 and yields a draw with
            /// State 3. The second call yields another draw. The third call finds MoveNext false,
            /// disposes the enumerator and settles in State 4.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<int> next)
            {
                if (this.State == 4)
                {
                    this.current = 0;
                    return 0;
                }
                if (this.State != 2)
                {
                    if (this.State == 3)
                    {
                        this.Index = 0;
                    }
                    else
                    {
                        // The range 0..length-1 gives exactly length steps. A length of zero or
                        // less makes the first MoveNext fail, so the sequence ends at once.
                        this.@enum = Microsoft.FSharp.Core.Operators.OperatorIntrinsics.RangeInt32(0, 1, this.length - 1).GetEnumerator();
                        this.State = 2;
                    }
                    if (this.@enum.MoveNext())
                    {
                        this.Index = this.@enum.Current;
                        this.State = 3;
                        // Random.Next with a maximum returns a value from 0 to alphabetLength-1.
                        // That keeps every index valid for AlphabetLookup.
                        this.current = this.rgen.Next(this.alphabetLength);
                        return 1;
                    }
                }
                // State is set to 4 before disposing, so a later Close sees the finished state and
                // does not dispose the enumerator again.
                this.State = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.@enum);
                this.@enum = null;
                this.State = 4;
                this.current = 0;
                return 0;
            }

            /// <summary>
            /// Runs when enumeration stops early. It disposes the range enumerator unless the
            /// sequence is already finished, then leaves the machine in State 4.
            /// </summary>
            public override void Close()
            {
                switch (this.State)
                {
                    case 1:
                    case 4:
                        break;

                    default:
                        this.State = 4;
                        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.@enum);
                        break;
                }
                this.State = 4;
                this.current = 0;
            }

            /// <summary>
            /// Tells the base sequence whether Close still has cleanup to do, which is only the
            /// case outside States 1 and 4.
            /// </summary>
            public override bool CheckClose
            {
                get
                {
                    switch (this.State)
                    {
                        case 1:
                        case 4:
                            return false;
                    }
                    return true;
                }
            }

            public override int LastGenerated
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.current;
                }
            }

            [DebuggerNonUserCode]
            public override IEnumerator<int> GetFreshEnumerator()
            {
                // The fresh enumerator shares the same Random instance, so enumerating again draws
                // new values rather than repeating the earlier ones.
                return new RandomIndexSequence(this.length, this.rgen, this.alphabetLength, 0, null, 0, 0);
            }
        }

        [Serializable]
        internal class AlphabetLookup : FSharpFunc<int, char>
        {
            internal AlphabetLookup()
            {
            }

            public override char Invoke(int index)
            {
                // An index outside 0 to 61 makes the string indexer throw an
                // IndexOutOfRangeException.
                return "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"[index];
            }
        }
    }
}
