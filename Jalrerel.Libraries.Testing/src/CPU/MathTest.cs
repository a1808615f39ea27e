/*
 * Measures arithmetic speed. Every worker thread repeatedly runs the Whets loops over decimal
 * values in batches of about 10 ms. It adds a fixed 350 units per completed pass to the shared
 * Counter until the interval ends. Whets keeps no state between calls, so each pass repeats the
 * same work from the same starting values.
 */
using System;
using System.Linq;

namespace Jalrerel.Libraries.Testing.CPU
{
    public class MathTest : ThreadedTest
    {
        public MathTest()
        {
        }

        public override void SingleRun()
        {
            int stepO = 10;

            // Each thread gets its own instance.
            Whets whets = new Whets();

            //start
            while ((DateTime.Now - StartTime).TotalMilliseconds < Interval)
            {
                if (!ContinueProgress) return;

                int num = 0;
                double oldms = DateTime.Now.Subtract(StartTime).TotalMilliseconds;
                // At least one pass runs per batch even if a pass takes longer than 10 ms; the
                // outer loop then checks for cancellation.
                while ((DateTime.Now.Subtract(StartTime).TotalMilliseconds - oldms) < stepO || (num == 0))
                {
                    whets.Run();
                    num++;
                }

                // Counter is shared by all workers, so the add is locked; Result divides it by the
                // elapsed seconds.
                lock (this)
                    Counter += 350.0 * num;
            }
        }

        /// <summary>
        /// whetstone algorithm
        /// </summary>
        class Whets
        {
            #region functions
            public Whets()
            {
            }

            /// <summary>
            /// All values are locals, so nothing carries over between calls. Every math call works
            /// in double and converts its result back to decimal, which throws OverflowException
            /// for NaN or infinite doubles. In a worker such an exception ends that thread's
            /// SingleRun, and the wrapper logs it to Errors.
            /// </summary>
            public void Run()
            {
                // Local variables
                long i, j, k,
                                ITERATIONS = 1500L,
                                N1 = 0L,
                                N2 = (12 * ITERATIONS),
                                N3 = (14 * ITERATIONS),
                                N4 = (345 * ITERATIONS),
                                N5 = (93 * ITERATIONS),
                                N6 = (210 * ITERATIONS),
                                N7 = (32 * ITERATIONS),
                                N8 = (899 * ITERATIONS),
                                N9 = (616 * ITERATIONS),
                                N10 = (0 * ITERATIONS),
                                N11 = (93 * ITERATIONS),
                                II = 4000L,
                                JJ = 1L,
                                LOOP = 1L,

                // Global variables initiailzation
                                J = 1L, K = 2L, L = 3L,
                                J1 = JJ * N1, J2 = JJ * N2, J3 = JJ * N3,
                                J4 = JJ * N4, J5 = JJ * N5, J6 = JJ * N6, J7 = JJ * N7,
                                J8 = JJ * N8, J9 = JJ * N9, J10 = JJ * N10, J11 = JJ * N11,
                                IL = II * LOOP,
                                IWHETSTONE = 450L;
                // T1 and T2 sit just below and just above 0.5; the modules below switch T between
                // them with T = 1 - T.
                decimal T, T1 = (Decimal)0.49999975, T2 = (Decimal)0.50000025, T0, T3 = 2.0M,

                                X1 = 1.0M, X2 = -1.0M, X3 = -1.0M, X4 = -1.0M,
                                X = 0.5M, Y = 0.5M, Z = 1.0M, Q, X0 = 0.5M,

                                E1_0 = 1.0M, E1_1 = -1.0M, E1_2 = -1.0M, E1_3 = -1.0M,
                                W = 1.0M;
                decimal[] E1 = new decimal[4];

                // Constants initialialzation
                T = T1;
                T0 = 0.5M;
                T3 = 2.0M;
                E1[0] = 1.0M;
                E1[1] = -1.0M;
                E1[2] = -1.0M;
                E1[3] = -1.0M;
                Q = 0;
                W = 1.0M;

                // Module 1: Simple Identifiers
                for (i = 0; i < N1 * 10; i++)
                {
                    E1[0] = (E1[0] + E1[1] + E1[2] - E1[3]) * T;
                    E1[1] = (E1[0] + E1[1] - E1[2] + E1[3]) * T;
                    E1[2] = (E1[0] - E1[1] + E1[2] + E1[3]) * T;
                    E1[3] = (-E1[0] + E1[1] + E1[2] + E1[3]) * T;
                }

                // T changes from 0.49999975 to 0.50000025 here.
                T = 1.0M - T;
                //Module 2: Array Elements (removed)
                // Module 3: Array as Parameter
                X = X0;
                Y = X0;
                T1 = 0.49999975M;
                T2 = 0.50000025M;
                T = 0.50000025M;
                T0 = 0.5M;
                T3 = 2.0M;
                //Module 4: Conditional Jumps
                for (i = 0; i < N4 * 10; i++)
                {
                    // With ITERATIONS at 1500 this loop runs 345*1500*10 = 5,175,000 times per
                    // pass, the most of any module.
                    X = T * ((decimal)System.Math.Atan((double)(T3 * (decimal)System.Math.Sin((double)X) * (decimal)System.Math.Cos((double)X)
                        / (decimal)(System.Math.Cos((double)(X + Y)) + System.Math.Cos((double)(X - Y)) - 1.0))));
                    Y = T * ((decimal)System.Math.Atan((double)(T3 * (decimal)System.Math.Sin((double)Y) * (decimal)System.Math.Cos((double)Y)
                        / (decimal)(System.Math.Cos((double)(X + Y)) + System.Math.Cos((double)(X - Y)) - 1.0))));
                }
                // T was set to 0.50000025 above, so Module 7 runs with 0.49999975.
                T = 1.0M - T;
                //Module 5: Omitted
                // Module 6: Integer Arithmetic
                J = 1;
                K = 2;
                L = 3;

                for (i = 0; i < N6 * 10; i++)
                {
                    // Starting from J=1, K=2, L=3, the three lines give J = 1*1*1 = 1, K = 6 - 2*2
                    // = 2 and L = 1*3 = 3, so the values repeat on every iteration and stay small
                    // over all 3,150,000 of them.
                    J = J * (K - J) * (L - K);
                    K = L * K - (L - J) * K;
                    L = (L - K) * (K + J);
                }
                // Module 7: Trigonometric Functions
                X = 0.5M;
                Y = 0.5M;
                for (i = 0; i < N7 * 10; i++)
                {
                    X = T * ((decimal)System.Math.Atan((double)(T2 * (decimal)System.Math.Sin((double)X)
                        * (decimal)System.Math.Cos((double)X) / (decimal)(System.Math.Cos((double)(X + Y))
                        + System.Math.Cos((double)(X - Y)) - 1.0))));
                    Y = T * ((decimal)System.Math.Atan((double)(T2 * (decimal)System.Math.Sin((double)Y)
                        * (decimal)System.Math.Cos((double)Y) / (decimal)(System.Math.Cos((double)(X + Y))
                        + System.Math.Cos((double)(X - Y)) - 1.0))));
                }
                // Back to 0.50000025 for Module 9's multiplier.
                T = 1.0M - T;
                // Module 8: Procedure Calls
                X = 1.0M;
                Y = 1.0M;
                Z = 1.0M;
                for (i = 0; i < N8; i++)
                {
                    // Starting from Z = 1, Log gives 0 and Exp(0) is 1, so Z stays 1 while the
                    // three library calls still run on every iteration.
                    Z = (decimal)System.Math.Sqrt(System.Math.Exp((double)((decimal)System.Math.Log((double)Z) / T2)));
                }
                // Module 9: Array Refernces
                j = 1;
                k = 2;
                L = 3;
                // With j = 1 and k = 2 these set E1[0] to 1 and E1[1] to 2; E1[3] keeps the value
                // it had before.
                E1[j - 1] = 1.0M;
                E1[k - 1] = 2.0M;
                E1[2] = 0.5M;
                for (i = 0; i < N9; i++)
                {
                    E1[0] = (E1[0] + E1[1] + E1[2] - E1[3]) * T;
                    E1[1] = (E1[0] + E1[1] - E1[2] + E1[3]) * T;
                    E1[2] = (E1[0] + E1[1] + E1[2] - E1[3]) * T;
                    // This is the only line here that divides by T3 (2.0) rather than multiplying
                    // by T.
                    E1[3] = (-E1[0] + E1[1] + E1[2] + E1[3]) / T3;
                }
                // Module 10: Integer Arithmetic
                j = 2;
                k = 3;
                for (i = 0; i < N10; i++)
                {
                    j = j + k;
                    k = j + k;
                    j = k - j;
                    k = k - j - j;
                }
                // Module 11: Standard Functions
                X = 0.75M;
                for (i = 0; i < N11; i++)
                {
                    // Uses T1, just under 0.5, starting from X = 0.75.
                    X = (decimal)System.Math.Sqrt(System.Math.Exp((double)((decimal)System.Math.Log((double)X) / T1)));
                }
                //Module 12: Omitted
                //Module 13: use PI via Taylor series from old Whetstone benchmark
                long ir, bn;
                bn = 200;
                decimal tt1 = 0, pt = 0;
                for (ir = 0; ir < bn; ++ir)
                {
                    // First step: ir = 0 gives (2*0 - 1) * 4 * (-1)^0 = -4, so pt = 0 + 1/-4 =
                    // -0.25 and tt1 = -1; the loop takes 200 such steps.
                    pt = (tt1 / 4.0M) +
                         (1.0M / ((2.0M * ir - 1M) * 4.0M * (decimal)Math.Pow(-1, ir)));
                    tt1 = (pt) * 4.0M;
                }
                //Module 14: Omitted
            }
            #endregion
        }
    }
}
