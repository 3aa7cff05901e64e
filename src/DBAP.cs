/*
 * Loads one rectangle instance from a numbered text file and hands its per-rectangle arrays to a
 * manage object, timing only that object's construction. SetInstance fills its public fields in
 * SetPoints, which must run before Program reads them. Main then prints the elapsed seconds, every
 * delta entry equal to 1, the value from getw and LB.
 */
using System;
namespace CG_DBAP
{
    class SetInstance
    {
        public int unitE;
        public int noRectangles;
        public int noSection;
        public int[] A; //(A,B)
        public int[] D;//(C,D)  A<C... B<D
        public int[] Width;
        public int[] Height;
        public int[] F;
        public int[] Des;


        public int BigM1 = 30;
        /// <summary>
        /// NoInst is shifted up by one first, so passing 2 reads instance3.txt and sets unitE to 2;
        /// numbers with no branch here, such as 6, leave unitE at 0.
        /// </summary>
        public void SetPoints(int NoInst)
        {
            NoInst = NoInst + 1;


            if (NoInst == 1) //instance 1
                unitE = 2;
            else
                if (NoInst == 2)  //instance 2
                unitE = 3; ;
            if (NoInst == 3)  //instance 3
                unitE = 2; ;
            if (NoInst == 4)  //instance 4
                unitE = 3; ;
            if (NoInst == 5)  //instance 5
                unitE = 3; ;
            if (NoInst == 18)  //instance 18
                unitE = 6; ;
            if (NoInst == 21)  //instance 21
                unitE = 7; ;


            string[] lines = System.IO.File.ReadAllLines("instance" + Convert.ToString(NoInst) + ".txt");


            noSection = int.Parse(lines[0]);
            noRectangles = int.Parse(lines[1]);

            A = new int[noRectangles];
            D = new int[noRectangles];
            Width = new int[noRectangles];
            Height = new int[noRectangles];
            F = new int[noRectangles];
            Des = new int[noRectangles];

           
            // Replaces the initial 30 with a value scaled to the instance, e.g. 12 rectangles
            // gives 120.
            BigM1 = 10 * noRectangles;

            for (int t = 0; t < noRectangles; t++)
            {
                F[t] = 100; //cost for using each new row
            }
       
            int j = 0;

            for (int i = 0; i < noRectangles; i++)
            {
                string[] words1 = lines[i + 2].Split(' ');
                Width[i] = int.Parse(words1[j]);
                j++;

                Height[i] = int.Parse(words1[j]);
                j++;


                A[i] = int.Parse(words1[j]);
                j++;


                D[i] = int.Parse(words1[j]);
                j++;

                Des[i] = int.Parse(words1[j]);
                j++;
                // Resetting j makes each rectangle's fields start at index 0 of its own line.
                j = 0;

            }

        }//end


    }//end class SetInstance

    class Program
    {
        static void Main(string[] args)
        {
            int noBlock, noSection;

            int[] wids, hghs, F, d, A, Des;

            double[, ,] delt;
            double H;

            int bigMc;

            int unit;

            SetInstance SetIn = new SetInstance();
            SetIn.SetPoints(2);
            noBlock = SetIn.noRectangles;

            noSection = SetIn.noSection;

            unit = SetIn.unitE;

            wids = SetIn.Width;
            hghs = SetIn.Height;
            F = SetIn.F;
            d = SetIn.D;
            A = SetIn.A;
            Des = SetIn.Des;
            bigMc = SetIn.BigM1;
            // The timed span covers only the manage constructor, not file reading or printing.
            DateTime startTime = DateTime.Now;
            // ********************** main part
            manage cplexmanage = new manage(noBlock, noSection, unit, hghs, wids, F, d, A, Des, bigMc);
            DateTime endTime = DateTime.Now;
            TimeSpan solvingTime = endTime.Subtract(startTime);
            Console.WriteLine("Time Span: (Second): " + solvingTime.TotalSeconds);
            delt = cplexmanage.getdelta();
            H = cplexmanage.getw();
            for (int i = 0; i < noBlock; i++)
            {
                for (int j = 0; j < noSection; j++)
                {
                    for (int unitNo = 0; unitNo < unit; unitNo++)
                    {
                        if (delt[i, j, unitNo] == 1)
                            Console.WriteLine("delta" + i + "," + j + "," + unitNo + "=" + delt[i, j, unitNo]);

                    }
                }
            }
            Console.WriteLine();
            Console.WriteLine("Height=" + H);
            Console.WriteLine("LB=" + cplexmanage.LB);
            Console.ReadLine();
        }
    }
}
