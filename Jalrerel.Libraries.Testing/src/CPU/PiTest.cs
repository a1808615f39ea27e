/*
 * Times a Gauss-based pi calculation to NumDigits digits on one thread, and uses the calculator's
 * per-iteration event to report progress and to stop the run when the test is canceled.
 */
using System;
using Jalrerel.PluginSDK;
using Jalrerel.Libraries.PICalc;

namespace Jalrerel.Libraries.Testing.CPU
{
    public class PiTest : ThreadedTest
    {
		private int numDig;

        public PiTest()
        {
            NumThreads = 1;
        }

		public int NumDigits
		{
			get { return numDig; }
			set { numDig = value; }
		}

        public override void SingleRun()
        {
			PICalc.PICalc p = new PICalc.PICalc(NumDigits);
			p.IterationComplete += new EventHandler(calc_IterationComplete);
			p.Initialize();
			// StartTime is taken after Initialize, so setup work is left out of the timing.
			StartTime = DateTime.Now;
			p.CalculateGauss();

            if (!IsCanceled)
            {
			    // The score is the elapsed seconds squared; for example, 3 s gives 9. A canceled
			    // run leaves Counter unchanged.
			    this.Counter = (DateTime.Now - StartTime).TotalSeconds;
			    this.Counter = this.Counter * this.Counter;
            }
        }

		private void calc_IterationComplete(object sender, EventArgs e)
		{
			PICalc.PICalc.IterationCompleteEventArgs ea = 
				(PICalc.PICalc.IterationCompleteEventArgs)e;			
            // all tests must report progress and cancel
            if (IsCanceled) ((PICalc.PICalc)sender).Cancel = true;
			else if (this.Operation != null)
			    this.Operation.Current = (int)(ea.Iteration * 100 / ((PICalc.PICalc)sender).NumIterations * Interval / 100.0);		 
		}

    }
}
