using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CG_DBAP
{
    class manage
    {
        /// <summary>
        /// Highest set index in which the last RunHeuristic run placed a free item; checked against
        /// E so that a schedule spilling into the extra sets is not kept.
        /// </summary>
        private int Emax = 0;
        /// <summary>
        /// sk, sx, se are the item, position and set of the branching entry picked by selectkxe,
        /// all -1 when no entry is fractional; fk, fx, fe are used only inside IsFractional as its
        /// single-pass flag. OBJECTIVE is CalculateObjective's running sum and iteration counts
        /// finished loop passes.
        /// </summary>
        private int sk, sx, se, fk, fx, fe, OBJECTIVE = 0, iteration = 0;
        private int I, W, E, BigM;
        /// <summary>
        /// Per-item data, read by the heuristic as: h handling length added to the start, w number
        /// of consecutive positions spanned, f weight on lateness and distance, d due time, a
        /// earliest start, des preferred first position.
        /// </summary>
        private int[] h, w, f, d, a, des;
        public double bestobj;
        /// <summary>
        /// The current node's values indexed [item, position, set], snapped to exactly 0 or 1 when
        /// within 0.0001; IsFractional also overwrites it.
        /// </summary>
        double[, ,] delta;
        /// <summary>
        /// Incumbent as strict 0/1 values; equatebestdelta stores any fractional entry as 0.
        /// </summary>
        double[, ,] bestdelta;
        public double MinUpperBound = double.MaxValue;
        /// <summary>
        /// Set to the bound of the last node that was branched on.
        /// </summary>
        public double LB = double.MaxValue;
        /// <summary>
        /// Entry i of every node list belongs to the same node: realdelta its values, treedelta its
        /// fixings (read by the heuristic as 1 fixed, 0 forbidden, -1 free), objtree its bound, and
        /// LBtree and LBsubtree the alg.getLB() and alg.getsubLB() values handed back to
        /// updatedelta when it branches.
        /// </summary>
        List<double[, ,]> realdelta = new List<double[, ,]>();
        List<int[, ,]> treedelta;
        List<double> objtree = new List<double>();
        List<double> LBtree = new List<double>();
        List<double> LBsubtree = new List<double>();
        ALG alg;
        TimeSpan elapsed;

        /// <summary>
        /// Keeps references to the caller's arrays, not copies, and runs the entire search before
        /// returning.
        /// </summary>
        public manage(int I, int W, int E, int[] h, int[] w, int[] f, int[] d, int[] a, int[] des, int BigM)
        {
            this.I = I; this.W = W; this.E = E; this.BigM = BigM;
            this.h = h; this.w = w; this.f = f; this.d = d; this.a = a; this.des = des;

            this.delta = new double[I, W, E];
            this.bestdelta = new double[I, W, E];
            treedelta = new List<int[, ,]>();
            this.optimize();
        }

        private void optimize()
        {
            bestobj = double.MaxValue;
            alg = new ALG(I, W, E, h, w, f, d, a, des, BigM);
            alg.initiate();
            
            //first 
            objtree.Add(alg.getMPobj());
            // Root node: a fixing array of all -1, so nothing is fixed yet; every list gets its
            // index-0 entry here.
            treedelta.Add(initiatebdelta());
            realdelta.Add(alg.getMdelta());
            LBtree.Add(alg.getLB());
            LBsubtree.Add(alg.getsubLB());
            // Wall-clock timing starts here, so alg.initiate() is not counted against the time
            // limit.
            DateTime start = System.DateTime.Now;
            // results.txt is opened in the working directory and replaced on every run.
            StreamWriter obj = new StreamWriter("results.txt");
            bestobj = alg.getInitialUB();
            obj.WriteLine("Initial Feasible Obj=" + bestobj);
            
            int iter = 0;
            // The search ends when the queue is empty, which means optimality was proven, or after
            // 10800 seconds (3 hours). elapsed is updated only at the end of each iteration, so the
            // final iteration can run past the limit.
            while (objtree.Count != 0 & elapsed.TotalSeconds < 10800)
            {
                
                getdeltazero(realdelta);//equate first lowerbound
                // selectkxe reads delta, which getdeltazero has just filled from the head node, so
                // these two calls must stay in this order.
                selectkxe();
                // iter is still 0 only on the first pass, so the root bound is written once.
                if (iter == 0)
                {
                    obj.WriteLine("Initial Relaxation Bound=" + objtree[0]);
                }
                iter++;
                // Each picked index is at least 0, so the sum is -3 only when all three stayed -1,
                // meaning no entry of the head node lies strictly between 0.0001 and 0.9999.
                if (sk + sx + se == -3)//if integer
                {
                    // An integral node whose bound beats the incumbent becomes the incumbent;
                    // delta still holds its snapped values from getdeltazero.
                    if (objtree[0] < bestobj)
                    {
                        bestobj = objtree[0];
                        equatebestdelta(delta);
                    }
                }
                else if (sk + sx + se != -3 & objtree[0] < bestobj)
                {
                    LB = objtree[0];
                    // The 0-child is built from the head's arrays; the head stays at index 0
                    // because children are only ever inserted from index 1.
                    alg.updatedelta(treedelta[0], LBtree[0],LBsubtree[0], bestobj, sk, sx, se,0);
                    alg.childinitiate();
                    int pos = objtree.Count();
                    // Rounding up prunes children that cannot beat an integer incumbent: bound
                    // 119.2 with bestobj 120 gives 120, which is not below 120, so the child is
                    // dropped.
                    if (Math.Ceiling(alg.getMPobj()) < bestobj & alg.childStat)//when ==, 0 added
                    {
                        // A large sentinel at the end guarantees the loop finds a larger value for
                        // any child below it; it is removed again after the loop.
                        objtree.Insert(pos, 1000000);
                        //update tree with math of math = max, bestobj=min
                        for (int i = 1; i < pos + 1; i++)
                        {
                            
                            // The child goes before the first larger bound, keeping objtree
                            // ascending. Example: [50, 52, 55, sentinel] and a child of 53: i=1
                            // fails (53 < 52 is false), i=2 succeeds, giving [50, 52, 53, 55,
                            // sentinel]. Equal bounds go behind existing ones.
                            if (alg.getMPobj() < objtree[i])
                            {
                                // The child's values are copied into a fresh array, so the stored
                                // node owns its own array rather than the one returned by
                                // alg.getMdelta().
                                double[, ,] deltahcheckfeasibility = new double[I, W, E];
                                double[, ,] templist = alg.getMdelta();
                                for (int e = 0; e < E; e++)
                                    for (int n = 0; n < I; n++)
                                        for (int o = 0; o < W; o++)
                                            deltahcheckfeasibility[n, o, e] = templist[n, o, e];
                                // The test above already requires the rounded-up bound to be below
                                // bestobj, so the second condition always holds here: an integral
                                // child becomes the incumbent and is not queued, and only
                                // fractional children reach the lists. IsFractional also rewrites
                                // delta as a side effect.
                                if (!IsFractional(deltahcheckfeasibility) & alg.getMPobj() < bestobj)
                                {
                                    bestobj = alg.getMPobj();
                                    equatebestdelta(deltahcheckfeasibility);
                                    // Setting i past the bound ends the loop after the first
                                    // placement.
                                    i = pos + 1;
                                }
                                else
                                {
                                    // All five lists insert at the same i so the node's entries
                                    // stay aligned.
                                    realdelta.Insert(i, deltahcheckfeasibility);
                                    int[, ,] templist1 = alg.getbdelta();
                                    int[, ,] templist2 = new int[I, W, E];
                                    for (int e = 0; e < E; e++)
                                        for (int n = 0; n < I; n++)
                                            for (int o = 0; o < W; o++)
                                                templist2[n, o, e] = templist1[n, o, e];
                                    treedelta.Insert(i, templist2);
                                    objtree.Insert(i, alg.getMPobj());
                                    LBtree.Insert(i, alg.getLB());
                                    LBsubtree.Insert(i, alg.getsubLB());
                                    i = pos + 1;
                                }
                            }
                        }
                        // Inserting shifted the sentinel but left it last, so removing the last
                        // entry removes exactly the sentinel.
                        objtree.RemoveAt(objtree.Count - 1);//remove upper bound
                    }
                    // The 1-child is built from the same head arrays but compared against bestobj
                    // as it stands now, which the 0-child may have lowered; the insertion that
                    // follows repeats the one above, with count in place of pos.
                    alg.updatedelta(treedelta[0], LBtree[0], LBsubtree[0], bestobj, sk, sx, se, 1);
                    alg.childinitiate();
                    int count = objtree.Count();
                    if (Math.Ceiling(alg.getMPobj()) < bestobj & alg.childStat)//when ==, 0 added
                    {
                        objtree.Insert(count, 1000000);
                        //update tree with math of math = max, bestobj=min
                        for (int i = 1; i < count + 1; i++)
                        {
                            if (alg.getMPobj() < objtree[i])
                            {
                                double[, ,] deltahcheckfeasibility = new double[I, W, E];
                                double[, ,] templist = alg.getMdelta();
                                for (int e = 0; e < E; e++)
                                    for (int n = 0; n < I; n++)
                                        for (int o = 0; o < W; o++)
                                            deltahcheckfeasibility[n, o, e] = templist[n, o, e];
                                if (!IsFractional(deltahcheckfeasibility) & alg.getMPobj() < bestobj)
                                {
                                    bestobj = alg.getMPobj();
                                    equatebestdelta(deltahcheckfeasibility);
                                    i = count + 1;
                                }
                                else
                                {
                                    realdelta.Insert(i, deltahcheckfeasibility);
                                    int[, ,] templist1 = alg.getbdelta();
                                    int[, ,] templist2 = new int[I, W, E];
                                    for (int e = 0; e < E; e++)
                                        for (int n = 0; n < I; n++)
                                            for (int o = 0; o < W; o++)
                                                templist2[n, o, e] = templist1[n, o, e];
                                    treedelta.Insert(i, templist2);
                                    objtree.Insert(i, alg.getMPobj());
                                    LBtree.Insert(i, alg.getLB());
                                    LBsubtree.Insert(i, alg.getsubLB());
                                    i = count + 1;
                                }
                            }
                        }
                        objtree.RemoveAt(objtree.Count - 1);//remove upper bound
                    }
                }

                

                //heuristic
                int[, ,] deltah = new int[I, W, E];
                // The heuristic runs on every head node, including integral or pruned ones, using
                // the head's fixings.
                for (int e = 0; e < E; e++)
                    for (int n = 0; n < I; n++)
                        for (int o = 0; o < W; o++)
                            deltah[n, o, e] = treedelta[0][n, o, e];

                RunHeuristic(deltah);

                // delta_h here is the field filled by RunHeuristic, and CalculateObjective also
                // reads the completion times c set by that run.
                int OBJ = CalculateObjective(delta_h);
                // On the root node a tie is kept too: the starting incumbent, the same
                // heuristic's cost, has no schedule of its own. A schedule that uses events past
                // the last one (Emax >= E) is not a schedule of this search and is not kept.
                if (Emax < E & (OBJ < bestobj | iter == 1 & OBJ == bestobj))
                {
                    bestobj = OBJ;
                    // Only the first E sets are copied; the Emax check above already limits free
                    // items to those sets.
                    double[, ,] temporary = new double[I, W, E];
                    for (int e = 0; e < E; e++)
                        for (int n = 0; n < I; n++)
                            for (int o = 0; o < W; o++)
                                temporary[n, o, e] = delta_h[n, o, e];
                    equatebestdelta(temporary);
                }

                // Remove deletes the first match: arrays match by reference and doubles by value,
                // and in both cases the first match is index 0 itself, so each list loses its
                // head. The next head is the smallest remaining bound.
                treedelta.Remove(treedelta[0]);
                objtree.Remove(objtree[0]);
                realdelta.Remove(realdelta[0]);
                LBtree.Remove(LBtree[0]);
                LBsubtree.Remove(LBsubtree[0]);

                iteration++;
                DateTime end = System.DateTime.Now;
                // elapsed is refreshed only here, which is what the loop condition reads.
                elapsed = end.Subtract(start);
            }
            obj.WriteLine("Final Feasible Obj=" + bestobj);
            obj.WriteLine();
            obj.WriteLine("Total CPU=" + elapsed.TotalSeconds);
            obj.WriteLine();
            // Because objtree is ascending, its first entry is the smallest bound still open.
            if (objtree.Count > 0)
                obj.WriteLine("Last Relaxation Bound=" + objtree[0]);
            else
                obj.WriteLine("Found Optimal");
            obj.Close();

        }

        /// <summary>
        /// Snaps each value from alg.getMdelta() into delta with the same 0.0001 and 0.9999
        /// thresholds as getdeltazero.
        /// </summary>
        private void equatedelta()//print what was received
        {
            for (int n = 0; n < E; n++)
                for (int i = 0; i < I; i++)
                    for (int j = 0; j < W; j++)
                    {
                        double holder = alg.getMdelta()[i, j, n];
                        if (holder > 0.9999)
                            delta[i, j, n] = 1;
                        else if (holder < 0.0001)
                            delta[i, j, n] = 0;
                        else
                            delta[i, j, n] = holder;
                    }
        }

        /// <summary>
        /// Picks the entry closest to 0.5 among those strictly inside (0.0001, 0.9999). Example:
        /// values 0.3, 0.55 and 0.9 give distances 0.2, 0.05 and 0.4, so the 0.55 entry is chosen.
        /// Because the test is strict, ties go to the first entry in set, item, position order.
        /// </summary>
        private void selectkxe()
        {
            sk = -1;
            sx = -1;
            se = -1;
            double maxdeviation = 0.4999;//use 0.5 to find most fractional attractiveness
            for (int e = 0; e < E; e++)
                for (int k = 0; k < I; k++)
                    for (int x = 0; x < W; x++)
                    {
                        double z = Math.Abs(delta[k, x, e] - 0.5);
                        if (z < maxdeviation)
                        {
                            maxdeviation = z;
                            sk = k;
                            sx = x;
                            se = e;
                        }
                    }
        }

        /// <summary>
        /// The while body runs exactly once, since the three flags are set to 0 after the first
        /// pass. It returns true if any snapped entry is neither 0 nor 1 (its distance from 1 is
        /// neither 1 nor 0) and leaves the snapped values in delta.
        /// </summary>
        private bool IsFractional(double[, ,] deltaMaster)
        {
            fk = -1; fx = -1; fe = -1;
            bool checker = false;
            double z = 0;
            while (fk + fx + fe == -3)
            {
                for (int e = 0; e < E; e++)
                    for (int k = 0; k < I; k++)
                        for (int x = 0; x < W; x++)
                        {
                            double holder = deltaMaster[k, x, e];
                            if (holder > 0.9999)
                                delta[k, x, e] = 1;
                            else if (holder < 0.0001)
                                delta[k, x, e] = 0;
                            else
                                delta[k, x, e] = holder;
                            z = Math.Abs(delta[k, x, e] - 1);
                            if (z != 1 & z != 0)
                            {
                                checker = true;
                                fk = 0; fe = 0; fx = 0;
                            }
                        }
                fk = 0; fe = 0; fx = 0;
            }
            return checker;
        }

        /// <summary>
        /// Writes 1 for values above 0.9999 and 0 otherwise, so 0.99995 becomes 1 while 0.5 becomes
        /// 0.
        /// </summary>
        private void equatebestdelta(double[, ,] deltaMaster)
        {
            for (int n = 0; n < E; n++)
                for (int i = 0; i < I; i++)
                    for (int j = 0; j < W; j++)
                    {
                        bestdelta[i, j, n] = 0;
                        double holder = deltaMaster[i, j, n];
                        if (holder > 0.9999)
                            bestdelta[i, j, n] = 1;
                        else if (holder < 0.0001)
                            bestdelta[i, j, n] = 0;
                    }
        }

        /// <summary>
        /// -1 in every cell marks a node on which nothing is fixed.
        /// </summary>
        private int[, ,] initiatebdelta()
        {
            int[, ,] temporary = new int[I, W, E];
            for (int n = 0; n < E; n++)
                for (int i = 0; i < I; i++)
                    for (int j = 0; j < W; j++)
                    {
                        temporary[i, j, n] = -1;
                    }
            return temporary;
        }

        /// <summary>
        /// Returns the field itself, so later changes to the incumbent are visible through the
        /// returned array.
        /// </summary>
        public double[, ,] getdelta()
        {
            return bestdelta;
        }
        public double[, ,] getrealdelta()
        {
            return delta;
        }
        /// <summary>
        /// Reads only the first node of the list passed in and fills the delta field, which it also
        /// returns.
        /// </summary>
        public double[, ,] getdeltazero(List<double[, ,]> realdelta)
        {
            for (int n = 0; n < E; n++)
                for (int i = 0; i < I; i++)
                    for (int j = 0; j < W; j++)
                    {
                        double holder = realdelta[0][i, j, n];
                        if (holder > 0.9999)
                            delta[i, j, n] = 1;
                        else if (holder < 0.0001)
                            delta[i, j, n] = 0;
                        else
                            delta[i, j, n] = holder;
                    }
            return delta;
        }

        public double getw()
        {
            return bestobj;
        }

        //HEURISTIC STUFF

        int E_h;
        /// <summary>
        /// Heuristic schedule over E_h sets: 1 placed, 0 forbidden, -1 free.
        /// </summary>
        int[, ,] delta_h;
        /// <summary>
        /// 1 when a position is taken in a set.
        /// </summary>
        int[,] sigma_h;
        /// <summary>
        /// 1 for the item that takes a position in a set.
        /// </summary>
        int[, ,] Sigma_h;
        /// <summary>
        /// Start time of the item that takes a position in a set.
        /// </summary>
        int[,] T_h;
        /// <summary>
        /// Shared with FindEmptySpace, which sets it when it places the current item.
        /// </summary>
        bool assigned = false;
        /// <summary>
        /// Completion time of each item, computed as start plus h.
        /// </summary>
        int[] c;
  
        /// <summary>
        /// This greedy repair fixes every item that already has a 1 in the node, then places each
        /// remaining item at its preferred position des in the earliest set where that span is
        /// free. If a later start would make the item late, it first searches nearby positions. E_h
        /// = E + I sets give room beyond E, one for each item, and the extra sets start out free
        /// (-1).
        /// </summary>
        private void RunHeuristic(int[, ,] deltah)
        {
            //Set up objects to fit data
            E_h = E + I;
            // All heuristic arrays are reallocated on each call, so nothing carries over between
            // nodes apart from Emax, which is reset below.
            delta_h = new int[I, W, E_h];
            sigma_h = new int[W, E_h];
            Sigma_h = new int[I, W, E_h];
            T_h = new int[W, E_h];
            //Allow the item to be assigned to one set//
            //This is a weakness as some items will 
            //not be assigned in the heuristic as a result of assigning 
            //items at the requested rate, however the tase still runs by overriding fixed variables
            assigned = false;


            // Items that are never placed keep a completion time of 0.
            c = new int[I];
            for (int e = 0; e < E; e++)
                for (int i = 0; i < I; i++)
                    for (int j = 0; j < W; j++)
                        delta_h[i, j, e] = deltah[i, j, e];

            // The extra sets past E are left free (-1).
            for (int e = E; e < E_h; e++)
                for (int i = 0; i < I; i++)
                    for (int j = 0; j < W; j++)
                        delta_h[i, j, e] = -1;

            // BX becomes the highest set holding a fixed 1, ng the fixed items and gctemp the free
            // items in ascending index order.
            int BX = 0;
            List<int> ng = new List<int>();
            List<int> gctemp = new List<int>();
            for (int i = 0; i < I; i++)
            {
                gctemp.Add(i);
                for (int j = 0; j < W; j++)
                    for (int e = 0; e < E_h; e++)
                        if (delta_h[i, j, e] == 1)
                        {
                            if (BX < e) BX = e;
                            ng.Add(i);
                            // Pushing j and e to their bounds ends both loops, so each item enters
                            // ng once and only its first 1, in position-major order, counts toward
                            // BX.
                            j = W;
                            e = E_h;
                        }
            }
            for (int i = 0; i < ng.Count; i++)
                gctemp.Remove(ng[i]);



            Emax = 0;
            // prevE is the highest set whose fixed items have been laid in; it only grows while
            // free items are handled.
            int prevE = -1;
            int curE = -1;
            int lateness = 0;
            for (int g = 0; g < gctemp.Count; g++)
            {
                assigned = false;
                // Starting at Emax means a later free item never goes into a set earlier than one
                // already used by a free item.
                curE = Emax;
                lateness = 0;
                while (assigned == false)
                {
                    // The fixed items in set prevE are laid in before the free item is tested, so
                    // their spans block it.
                    if (prevE < curE) prevE = curE;

                    //item k can be received in set e, but not in the same warehouse as before//
                    for (int k = 0; k < ng.Count; k++)
                        for (int n = 0; n < W; n++)
                            if (delta_h[ng[k], n, prevE] == 1)
                            {
                                // temp_ap is the latest start-plus-handling in earlier sets over
                                // the fixed item's span. Example: an occupant starting at 10 with
                                // h 5 gives 15; with a[k] = 12 the fixed item starts at 15.
                                int temp_ap = 0;
                                if (prevE > 0)
                                {
                                    for (int m = n; m < n + w[ng[k]]; m++)
                                        for (int v = 1; v < prevE + 1; v++)
                                            for (int i = 0; i < I; i++)
                                            {
                                                if (temp_ap < T_h[m, prevE - v] + Sigma_h[i, m, prevE - v] * h[i])
                                                    temp_ap = T_h[m, prevE - v] + Sigma_h[i, m, prevE - v] * h[i];
                                            }
                                }
                                int temp_s = 0;

                                // In set 0 nothing comes earlier, so the start is the item's own
                                // a.
                                if (prevE == 0)
                                {
                                    c[ng[k]] = a[ng[k]] + h[ng[k]];
                                    temp_s = a[ng[k]];
                                }
                                else
                                {
                                    if (temp_ap < a[ng[k]]) temp_s = a[ng[k]];
                                    else temp_s = temp_ap;
                                    c[ng[k]] = temp_s + h[ng[k]];
                                }
                                for (int m = n; m < n + w[ng[k]]; m++)
                                {
                                    T_h[m, prevE] = temp_s;
                                    sigma_h[m, prevE] = 1;
                                    Sigma_h[ng[k], m, prevE] = 1;
                                }
                            }



                    // GX counts the taken positions in the preferred span at curE, and RX is the
                    // latest finish over that span in earlier sets.
                    double GX = 0;
                    int RX = 0;
                    int j = des[gctemp[g]];
                    while (j < des[gctemp[g]] + w[gctemp[g]])
                    {
                        GX += sigma_h[j, curE];
                        if (curE > 0)
                        {
                            for (int v = 1; v < curE + 1; v++)
                                for (int i = 0; i < I; i++)
                                {
                                    // Non-occupants add h times 0, so only the occupant's handling
                                    // length lengthens the finish.
                                    if (RX < T_h[j, curE - v] + Sigma_h[i, j, curE - v] * h[i])
                                        RX = T_h[j, curE - v] + Sigma_h[i, j, curE - v] * h[i];
                                }
                        }
                        j++;
                    }

                    int startTime = 0;
                    // GX = 0 means the whole preferred span is free in this set.
                    if (GX == 0 & assigned == false)
                    {
                        if (curE == 0)
                        {
                            c[gctemp[g]] = a[gctemp[g]] + h[gctemp[g]];
                            startTime = a[gctemp[g]];
                        }
                        else
                        {
                            if (RX < a[gctemp[g]]) startTime = a[gctemp[g]];
                            else startTime = RX;
                            c[gctemp[g]] = startTime + h[gctemp[g]];
                        }
                        // On time and not forbidden is placed at des. Example: a = 10, RX = 14, h
                        // = 6 gives start 14 and c = 20, which fits a due time of 20.
                        if (d[gctemp[g]] - c[gctemp[g]] >= 0 & delta_h[gctemp[g], des[gctemp[g]], curE] != 0)
                        {
                            delta_h[gctemp[g], des[gctemp[g]], curE] = 1;

                            assigned = true;
                            for (int m = des[gctemp[g]]; m < des[gctemp[g]] + w[gctemp[g]]; m++)
                            {
                                T_h[m, curE] = startTime;
                                sigma_h[m, curE] = 1;
                                Sigma_h[gctemp[g], m, curE] = 1;
                            }
                            if (curE > Emax) Emax = curE;
                        }
                        else
                        {
                            // Example: c = 23 and d = 20 give lateness 3, so FindEmptySpace tries
                            // offsets 0 to 2 in earlier sets.
                            lateness = c[gctemp[g]] - d[gctemp[g]];
                            // Exactly one unit of lateness is accepted at des. With more lateness,
                            // FindEmptySpace searches up to lateness positions away for an earlier
                            // slot.
                            if (lateness == 1 & delta_h[gctemp[g], des[gctemp[g]], curE] != 0)
                            {
                                delta_h[gctemp[g], des[gctemp[g]], curE] = 1;
                                assigned = true;
                                for (int m = des[gctemp[g]]; m < des[gctemp[g]] + w[gctemp[g]]; m++)
                                {
                                    T_h[m, curE] = startTime;
                                    sigma_h[m, curE] = 1;
                                    Sigma_h[gctemp[g], m, curE] = 1;
                                }
                                if (curE > Emax) Emax = curE;
                            }
                            else if (lateness > 1 & delta_h[gctemp[g], des[gctemp[g]], curE] != 0)
                            {
                                FindEmptySpace(curE, lateness, gctemp[g], delta_h);
                            }


                            // If no earlier slot was found, the item is placed late at des rather
                            // than left out.
                            if (assigned == false & delta_h[gctemp[g], des[gctemp[g]], curE] != 0)
                            {
                                delta_h[gctemp[g], des[gctemp[g]], curE] = 1;
                                assigned = true;
                                for (int m = des[gctemp[g]]; m < des[gctemp[g]] + w[gctemp[g]]; m++)
                                {
                                    T_h[m, curE] = startTime;
                                    sigma_h[m, curE] = 1;
                                    Sigma_h[gctemp[g], m, curE] = 1;
                                }
                                if (curE > Emax) Emax = curE;
                            }


                            // When des is forbidden in this set, up to 24 offsets are searched in
                            // earlier sets, and otherwise the next set is tried.
                            if (assigned == false & delta_h[gctemp[g], des[gctemp[g]], curE] == 0)
                            {
                                FindEmptySpace(curE, 24, gctemp[g], delta_h);
                                if (assigned == false)
                                    curE++;

                            }
                        }
                    }
                    else
                    {
                        // An occupied span moves the search to the next set.
                        curE++;
                    }


                }
            }//outer

            // Fixed items in sets after the last free item's set, up to BX, are laid in too; with
            // no free items curE is still -1, so sets 0 to BX are all processed.
            if (curE < BX)
            {
                int cure1 = curE + 1;
                
                for (int e = cure1; e < BX + 1; e++)
                    for (int k = 0; k < ng.Count; k++)
                        for (int n = 0; n < W; n++)
                            if (delta_h[ng[k], n, e] == 1)
                            {
                                // Same latest-finish rule as above, applied in set e.
                                int temp_ap = 0;
                                for (int m = n; m < n + w[ng[k]]; m++)
                                    for (int v = 1; v < e + 1; v++)
                                        for (int i = 0; i < I; i++)
                                        {
                                            if (temp_ap < T_h[m, e - v] + Sigma_h[i, m, e - v] * h[i])
                                                temp_ap = T_h[m, e - v] + Sigma_h[i, m, e - v] * h[i];
                                        }
                                int temp_s = 0;
                                if (temp_ap < a[ng[k]]) temp_s = a[ng[k]];
                                else temp_s = temp_ap;
                                c[ng[k]] = temp_s + h[ng[k]];
                                for (int m = n; m < n + w[ng[k]]; m++)
                                {
                                    T_h[m, e] = temp_s;
                                    sigma_h[m, e] = 1;
                                    Sigma_h[ng[k], m, e] = 1;
                                }
                            }
            }//bx
            
        }
        
        /// <summary>
        /// Tries offsets i from 0 to deviation-1 and sets g strictly before ee, first at des+i and
        /// then at des-i, placing the item at the first fit; with ee = 0 nothing is searched.
        /// </summary>
        private void FindEmptySpace(int ee, int deviation, int k, int[, ,] delta_h)
        {
            double GX = 0.0;
            for (int i = 0; i < deviation; i++)
            {
                for (int g = 0; g < ee; g++)
                {
                    List<int> Bg = new List<int>();
                    int RX = 0;
                    int AI;
                    // des+i must leave room for all w positions, so its span cannot run past W.
                    if (assigned == false & des[k] + i < W - w[k] + 1)
                    {
                        GX = 0.0;
                        for (AI = des[k] + i; AI < des[k] + i + w[k]; AI++)
                        {
                            GX += sigma_h[AI, g];
                            if(g>0)
                            {
                                for (int ki = 0; ki < I; ki++)
                                    for (int n = 1; n < g + 1; n++)
                                    {
                                        if (RX < T_h[AI, g - n] + Sigma_h[ki, AI, g - n] * h[ki])
                                            RX = T_h[AI, g - n] + Sigma_h[ki, AI, g - n] * h[ki];
                                    }
                                // Bg collects the nonzero start times on the span in sets g
                                // through ee, which the item must finish before.
                                for (int g1 = g; g1 < ee + 1; g1++)
                                {
                                    if (T_h[AI, g1] != 0) Bg.Add(T_h[AI, g1]);
                                }
                            }
                            else
                            {
                                RX = 0;
                                for (int g1 = 0; g1 < ee + 1; g1++)
                                    if (T_h[AI, g1] != 0) Bg.Add(T_h[AI, g1]);
                            }
                        }
                        // RG is the earliest of those starts, or 100000 when there are none.
                        int RG = 0; int R = Bg.Count();
                        if (R != 0)
                            RG = Bg.Min();
                        else
                            RG = 100000;
                        // After this RX is at least a, so the start chosen below always equals RX.
                        if (RX < a[k]) RX = a[k];
                        // Accepted when the span is free, the item fits before RG and the cell is
                        // not forbidden. Example: RX = 20 and Bg = {30, 45} give RG = 30, so h = 8
                        // fits (30 - 20 = 10) while h = 12 does not.
                        if (GX == 0.0 & RG - RX >= h[k] & delta_h[k, des[k] + i, g] != 0)
                        {
                            int startTime = 0;
                            if (RX < a[k]) startTime = a[k];
                            else startTime = RX;

                            c[k] = startTime + h[k];
                            delta_h[k, des[k] + i, g] = 1;
                            assigned = true;
                            for (int AB = des[k] + i; AB < des[k] + i + w[k]; AB++)
                            {
                                T_h[AB, g] = startTime;
                                sigma_h[AB, g] = 1;
                                Sigma_h[k, AB, g] = 1;
                            }
                            if (g > Emax) Emax = g;
                        }
                        
                    }
                    // Bg is emptied so the left-side span is judged only on its own start times.
                    Bg.Clear();
                    // At i = 0 this is the same position as the right side, so it is tried only
                    // when that attempt failed.
                    if (assigned == false & des[k] - i >= 0)
                    {
                        GX = 0.0;
                        RX = 0;
                        int AA;
                        for (AA = des[k] - i; AA < des[k] - i + w[k]; AA++)
                        {
                            GX += sigma_h[AA, g];
                            if (g > 0)
                            {
                                for (int ki = 0; ki < I; ki++)
                                    for (int n = 1; n < g + 1; n++)
                                    {
                                        if (RX < T_h[AA, g - n] + Sigma_h[ki, AA, g - n] * h[ki])
                                            RX = T_h[AA, g - n] + Sigma_h[ki, AA, g - n] * h[ki];
                                    }
                                for (int g1 = g; g1 < ee + 1; g1++)
                                {
                                    if (T_h[AA, g1] != 0)
                                        Bg.Add(T_h[AA, g1]);
                                }
                            }
                            else
                            {
                                RX = 0;
                                for (int g1 = 0; g1 < ee + 1; g1++)
                                    if (T_h[AA, g1] != 0) Bg.Add(T_h[AA, g1]);
                            }
                        }
                        int RG = 0; int R = Bg.Count();
                        if (R != 0)
                            RG = Bg.Min();
                        else
                            RG = 100000;
                        if (RX < a[k]) RX = a[k];
                        if (GX == 0.0 & RG - RX >= h[k] & delta_h[k, des[k] - i, g] != 0)
                        {
                            int startTime = 0;
                            if (RX < a[k]) startTime = a[k];
                            else startTime = RX;
                            c[k] = startTime + h[k];
                            delta_h[k, des[k] - i, g] = 1;
                            assigned = true;
                            for (int AB = des[k] - i; AB < des[k] - i + w[k]; AB++)
                            {
                                T_h[AB, g] = startTime;
                                sigma_h[AB, g] = 1;
                                Sigma_h[k, AB, g] = 1;
                            }
                        }
                    }
                    // Covers placements from both sides, since the left-side branch does not
                    // update Emax itself.
                    if (assigned == true & g > Emax) Emax = g;
                    if (assigned == true)
                    {
                        // Pushing g and i to their bounds ends both loops after a placement.
                        g = ee;
                        i = deviation;
                    }
                }
            }
        }

        /// <summary>
        /// Sum of completion times plus, for each cell equal to 1, f times the lateness (if
        /// positive) and f times the distance from des. Example: c = 30, d = 25, f = 2, des 4,
        /// placed at 6 gives 30 + 10 + 4 = 44.
        /// </summary>
        private int CalculateObjective(int[, ,] delta_h)
        {

            OBJECTIVE = 0;
            for (int k = 0; k < I; k++)
            {
                OBJECTIVE += c[k];
                for (int i = 0; i < W; i++)
                    for (int e = 0; e < E_h; e++)
                    {
                        if (delta_h[k, i, e] == 1)
                        {
                            if (c[k] - d[k] > 0)
                                OBJECTIVE += f[k] * (c[k] - d[k]);
                            OBJECTIVE += f[k] * Math.Abs(des[k] - i);
                        }
                    }
            }
            return OBJECTIVE;
        }
    }
}
