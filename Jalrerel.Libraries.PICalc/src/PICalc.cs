using System;
using System.IO;
using System.Reflection;
using NETXPF.Library;

/// <summary>
/// A namespace that calculates the value of pi out to a certain decimal place.
/// </summary>
namespace Jalrerel.Libraries.PICalc
{
    /// <summary>
    ///  A class to calculate pi to the nth decimal place.
    /// </summary>
    public class PICalc
    {
        /// <summary>
        /// An event handler for every iteration that is complete.
        /// </summary>
        public class IterationCompleteEventArgs : EventArgs
        {
            private int iteration;

            /// <summary>
            /// The current iteration of the loop.
            /// </summary>
            public int Iteration
            {
                get { return iteration; }
                set { iteration = value; }
            }

			/// <summary>
			/// Default constructor for <see cref="Jalrerel.Libraries.PICalc.PICalc.IterationCompleteEventArgs"/>
			/// </summary>
            public IterationCompleteEventArgs() { }
        }

		mpir.mpf_t a, 
                   a1, 
                   b, 
                   b1, 
                   t, 
                   t1, 
                   p, 
                   p1, 
                   pi, 
                   temp;

        private int places;

        /// <summary>
        /// The number of decimal places pi must go out to.
        /// </summary>
        public int DecimalPlaces
        {
            get { return places; }
            set { places = value; }
        }

        /// <summary>
        /// The number of iterations.
        /// </summary>
        public int NumIterations
        {
            get
            {
                // The Gauss method roughly doubles the correct digits per pass, so about
                // log2(places) passes are needed; 1000 places gives floor(9.97) = 9.
                return (int)Math.Floor(Math.Log(DecimalPlaces) / Math.Log(2));
            }
        }

        private bool cancel;
		/// <summary>
		/// Whether or not to cancel the current calculation.
		/// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

		/// <summary>
		/// The event handler for <see cref="Jalrerel.Libraries.PICalc.PICalc.IterationCompleteEventArgs"/>.
		/// </summary>
        public event EventHandler IterationComplete;
        
        private void ExtractResource(string filename)
        {
            // Embedded resources are named by namespace plus file name, so each file must be
            // embedded under this class's namespace.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                this.GetType().Namespace + "." + filename);
            if ( stream != null ) {
                try {
                    File.WriteAllBytes(filename, IOUtils.ReadFully(stream));
                } catch ( Exception ) {
                    // IT'S OK...IT MEANS THE FILE ALREADY EXISTS
                }
            } else {
                // A missing embedded resource stops initialization here rather than failing later
                // inside the native calls.
                throw new NullReferenceException();
            }
        }

		/// <summary>
		/// Initializes all the needed resources, including extracting out binaries if needed.
		/// </summary>
        public void Initialize()
        {
            // Only xmpir32.dll is checked, so the three libraries are extracted together when it
            // is absent from the working directory.
            if ( !File.Exists("xmpir32.dll") ) {
                ExtractResource("dl4windows.dll");
                ExtractResource("xmpir32.dll");
                ExtractResource("xmpir64.dll");
            }
            // Converts decimal digits to bits for the MPIR precision, since one digit needs
            // log2(10) ≈ 3.32 bits; 100 places gives 332 bits.
            uint precisionBits = (uint)(DecimalPlaces / Math.Log10(2));
            a = mpir.mpf_init2(precisionBits);
            b = mpir.mpf_init2(precisionBits);
            t = mpir.mpf_init2(precisionBits);
            p = mpir.mpf_init2(precisionBits);
            pi = mpir.mpf_init2(precisionBits);

            temp = mpir.mpf_init2(precisionBits);
            a1 = mpir.mpf_init2(precisionBits);
            b1 = mpir.mpf_init2(precisionBits);
            t1 = mpir.mpf_init2(precisionBits);
            p1 = mpir.mpf_init2(precisionBits);

            // Cancel is reset here, so Initialize must be called again before each calculation
            // because the values are cleared at the end.
            Cancel = false;
        }

		/// <summary>
		/// Calculates pi via the Gauss method.
		/// </summary>
		/// <returns>Returns pi as a string to the desired number of decimal places, or an empty string if cancelled.</returns>
        public string CalculateGauss()
        {
            int count = NumIterations;
            mpir.mpf_set_d(a, 1);
            mpir.mpf_set_d(b, 2);
            mpir.mpf_sqrt(b, b);
            // b starts at 1/sqrt(2), t at 1/4 and p at 1, the standard starting values of the
            // method.
            mpir.mpf_ui_div(b, 1, b);
            mpir.mpf_set_d(t, 0.25);
            mpir.mpf_set_d(p, 1);
            for ( int i = 1; i <= count; ++i ) {
                // Cancel is checked only between iterations, so a pass already running completes
                // first.
                if ( Cancel ) {
                    mpir.mpf_clear(temp);
                    mpir.mpf_clear(a1);
                    mpir.mpf_clear(b1);
                    mpir.mpf_clear(p1);
                    mpir.mpf_clear(t1);
                    mpir.mpf_clear(a);
                    mpir.mpf_clear(b);
                    mpir.mpf_clear(t);
                    mpir.mpf_clear(p);
                    mpir.mpf_clear(pi);
                    return string.Empty;
                }
                mpir.mpf_set(b1, b);
                mpir.mpf_set(p1, p);
                mpir.mpf_set(a1, a);

                // Run this in parallel
                Parallel.For(0, 3, (j) =>
                {
                    if ( j == 0 ) {
                        mpir.mpf_mul(b, a1, b1);
                        mpir.mpf_sqrt(b, b);
                    }
                    if ( j == 1 ) {
                        mpir.mpf_set(t1, t);
                        // This branch writes a before using it, so the subtraction below sees the
                        // new a against the old a1, giving the (a - a')^2 term.
                        mpir.mpf_add(temp, a, b1);
                        mpir.mpf_div_ui(a, temp, 2);
                        mpir.mpf_sub(temp, a1, a);
                        mpir.mpf_pow_ui(temp, temp, 2);
                        mpir.mpf_mul(temp, temp, p1);
                        mpir.mpf_sub(t, t1, temp);
                    }
                    if ( j == 2 ) {
                        mpir.mpf_mul_ui(p, p1, 2);
                    }
                });
                if ( IterationComplete != null ) {
                    // Iteration runs from 1 up to NumIterations.
                    IterationComplete(this, new IterationCompleteEventArgs
                    {
                        Iteration = i
                    });
                }
            }
            // pi ≈ (a + b)^2 / (4t); a is reused as scratch to hold 4t once the loop is finished.
            mpir.mpf_add(pi, a, b);
            mpir.mpf_pow_ui(pi, pi, 2);
            mpir.mpf_mul_ui(a, t, 4);
            mpir.mpf_div(pi, pi, a);
            long exp;
            // The returned digits carry no decimal point; exp gives the decimal exponent, which is
            // 1 for pi.
            string digits = mpir.mpf_get_string(out exp, 10, (uint)DecimalPlaces, pi);
            mpir.mpf_clear(a);
            mpir.mpf_clear(b);
            mpir.mpf_clear(t);
            mpir.mpf_clear(p);
            mpir.mpf_clear(pi);
            mpir.mpf_clear(temp);
            mpir.mpf_clear(a1);
            mpir.mpf_clear(b1);
            mpir.mpf_clear(t1);
            mpir.mpf_clear(p1);
            return digits;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="PICalc"/> class.
		/// </summary>
		/// <param name="decimalPlaces">The number of decimalPlaces to calculate pi out to.</param>
        public PICalc(int decimalPlaces)
        {
            DecimalPlaces = decimalPlaces;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="PICalc"/> class.
		/// </summary>
        public PICalc() { }

    }
}
