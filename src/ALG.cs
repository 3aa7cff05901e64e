/*
 * Runs column generation with CPLEX: a master LP weights columns through lambda, each column a
 * plan for one event, and each event e has its own MIP sub-problem over binary delta[vessel,
 * position, e], per-position start times ST, completions cıkıs and tardiness z. initiate must run
 * first: it builds every sub-problem, the master rows and the artificial and heuristic seed
 * columns, then optalg prices each event with master duals and adds the best column until none
 * improves. For a branch node, updatedelta bounds lambda and delta and childinitiate re-solves.
 * LVdelta, LVevent and containVessel follow lambda's order after its artificial columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ILOG.Concert;
using ILOG.CPLEX;
namespace CG_DBAP
{
    class ALG
    {
        /// <summary>
        /// Counts passes of the pricing loop; optalg resets it to zero on each call.
        /// </summary>
        int iter;
        //public out vars
        int contVarNo;
        /// <summary>
        /// Master objective after the last optalg run, read through getMPobj.
        /// </summary>
        double MPobj;
        /////////////////////////////////////General Info//////////////////////////////////
        int I;//No of Vessel
        int W; //No of Berth
        int E;    //No of Event
        int aMin = -1; // From Experimental design
        /// <summary>
        /// Large constant that switches sub-problem rows on or off through delta terms; it is also
        /// the right side of the master rows Eta_l and Pi_le.
        /// </summary>
        int BigM;
        /// <summary>
        /// Added to a start time to give a completion time, and summed over covering vessels to
        /// form each position's load in the master rows.
        /// </summary>
        int[] h;// Length
        /// <summary>
        /// A vessel starting at position j covers positions j to j + w - 1, so its valid starts run
        /// from 0 to W - w.
        /// </summary>
        int[] w;// Needed Quay Length
        /// <summary>
        /// Multiplies both tardiness and the distance from des in every column cost and in the
        /// heuristic objective.
        /// </summary>
        int[] f;// Penalty Cost for deadlines of vessels
        /// <summary>
        /// Completion beyond this value is tardiness: z &gt;= c - d in the sub-problems, and c - d
        /// in CalculateObjective.
        /// </summary>
        int[] d;// deadline of Vessels
        int[] a;  // Arrival Time of Vessels
        /// <summary>
        /// RunHeuristic tries this start position first, and cost grows by f times the distance of
        /// the chosen start from it.
        /// </summary>
        int[] des;// Desired Berthing location of each vessel
        /// <summary>
        /// Within one node this never decreases, since CalculateLowerBound keeps the larger of old
        /// and new; updatedelta replaces it for a new node.
        /// </summary>
        double lowerbound = double.MinValue;//Master Problem Lower Bound
        /// <summary>
        /// Only stored by updatedelta and returned by getsubLB.
        /// </summary>
        double sublowerbound = double.MinValue;//Sub Problem Lower Bound
        public int Noofp = 0;
        ////////////////////////////////////////////////////////////////////////////////////

        //////////////////////////LP Solver Initialisation (For Sub Problems)/////////////////////////////////
        Cplex[] SubPrs;  //Sub Problem Solver
        /// <summary>
        /// Indexed [vessel, start position, event]; the entries of event e belong to the model
        /// SubPrs[e] only.
        /// </summary>
        INumVar[, ,] delta; // Decision variable of sub problem deltaijk;
        /// <summary>
        /// Indexed [position, event]: one start time per position in each event, shared by all
        /// positions a vessel covers.
        /// </summary>
        INumVar[,] ST; //Decision variable of sub problem STjk
        /// <summary>
        /// Indexed [vessel, event]; forced to 0 when the vessel has no start in that event.
        /// </summary>
        INumVar[,] cıkıs;//Decision variable of sub problem c
        /// <summary>
        /// Indexed [vessel, event]; bounded below by 0 and by c - d.
        /// </summary>
        INumVar[,] z;//Decision variable of sub problem tardiness
        IObjective[] ReducedCost;  //Reduced cost for each sub problem
        /// <summary>
        /// One pricing expression per event, rebuilt by UpdateSS from the latest duals and copied
        /// into ReducedCost by optalg; index i must match event i.
        /// </summary>
        List<ILinearNumExpr> reducedCosts;
        /////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////LP Solver Initialisation (For Master Problem)///////////////////
        Cplex masterSolver;  //Master Problem Solver solver
        /// <summary>
        /// Minimised sum of column costs times lambda, plus the artificial columns' entries.
        /// </summary>
        IObjective Height;//Objective Function of Master Probles solve
        IRange[] Beta_k; // Duals of Constraints on Equation 8
        IRange[] Alpha_e; // Duals of Constraints on Equation 9
        IRange[] Eta_l; // Duals of Constraints on Equation 10
        IRange[,] Theta_le; // Duals of Constraints on Equation 11
        IRange[,] Pi_le; // Duals of Constraints on Equation 12
        IRange[,] Omega_le; // Duals of Constraints on Equation 14
        double[] beta_k;// values of dual variables in constraint 8
        double[] alpha_e;// values of dual variables in constraint 9
        double[] eta_l;// values of dual variables in constraint 10
        /// <summary>
        /// theta_le and omega_le have E - 1 event columns because Theta_le and Omega_le rows exist
        /// only for events before the last.
        /// </summary>
        double[,] theta_le;// values of dual variables in constraint 11
        double[,] pi_le;// values of dual variables in constraint 12
        double[,] omega_le;// values of dual variables in constraint 14
        ///////////////////////////////////////////////////////////////////////
        ////////////////////////B&B Additional Variables///////////////////////
        int initialLambda1 = 0;
        /// <summary>
        /// Branching state from updatedelta: -1 leaves delta[vessel, position, event] free, 0
        /// forbids it and 1 forces it.
        /// </summary>
        int[, ,] bdelta;
        public double bestObj = double.MaxValue; // Best Solution in time interval between B&B Nodes
        ////////////////////////////////////////////////////////////////////////
        ////////////////////////Restore Node Values/////////////////
        List<INumVar> lambda = new List<INumVar>();
        /// <summary>
        /// delta slice of each non-artificial column, zero outside its own event; restore weights
        /// it by lambda and updatedelta compares it against bdelta.
        /// </summary>
        List<double[, ,]> LVdelta;
        /// <summary>
        /// Vessels whose artificial column was positive at the last GetChildState call.
        /// </summary>
        List<int> posArtificial = new List<int>();
        List<int> oldArt = new List<int>();
        /// <summary>
        /// Event index of each non-artificial column.
        /// </summary>
        List<int> LVevent = new List<int>();
        /// <summary>
        /// Per column, which vessels it places anywhere in its event; updatedelta uses it to close
        /// columns of other events that hold a vessel forced elsewhere.
        /// </summary>
        List<bool[]> containVessel;
        /// <summary>
        /// Lambda-weighted sum of column deltas from restore, so values strictly between 0 and 1
        /// show a fractional assignment.
        /// </summary>
        double[, ,] Mdelta;
        /// <summary>
        /// False when an artificial column is positive after a master solve or when a sub-problem
        /// was infeasible.
        /// </summary>
        public bool childStat;

        //////////////////////////////////////////////////////////////
        //////////////////////////General Values//////////////////////
        int intVarNo = 0;
        double[, ,] coefSub;
        /// <summary>
        /// Shared between RunHeuristic and FindEmptySpace: FindEmptySpace sets it when it places
        /// the current vessel, and RunHeuristic reads it right after the call.
        /// </summary>
        bool assigned = false;
        /// <summary>
        /// Indexed [position, event]; set to 1 once any vessel covers that position in that event.
        /// </summary>
        double[,] sigma_h;
        double[, ,] delta_h;
        /// <summary>
        /// Indexed [vessel, position, event]; 1 where that vessel covers the position, so Sigma_h
        /// times h gives that vessel's handling time there and 0 for others.
        /// </summary>
        double[, ,] Sigma_h;
        /// <summary>
        /// Start time at [position, event]; FindEmptySpace treats a value of 0 as no vessel started
        /// there.
        /// </summary>
        double[,] T_h;
        /// <summary>
        /// Heuristic completion time per vessel, read by CalculateObjective and copied into the
        /// seed columns.
        /// </summary>
        double[] c;
        /// <summary>
        /// Heuristic tardiness per vessel, left 0 for vessels that finish by d.
        /// </summary>
        double[] zinitial;
        /// <summary>
        /// Highest event index given to a vessel that was not forced in deltah; CalculateObjective
        /// and getInitialUB compare it with E.
        /// </summary>
        int Emax = 0;
        /// <summary>
        /// Heuristic plan value from CalculateObjective, returned by getInitialUB.
        /// </summary>
        double OBJECTIVE = 0;
        /// <summary>
        /// Event count used by the heuristic, E plus I.
        /// </summary>
        int E_h;
        /////////////////////////////////////////////////////////////
        public ALG(int I, int W, int E, int[] h, int[] w, int[] f, int[] d, int[] a, int[] des, int BigM)
        {
            #region Initialize General Props
            this.I = I;
            this.W = W;
            this.E = E;
            this.BigM = BigM;
            this.h = h;
            this.w = w;
            this.f = f;
            this.d = d;
            this.a = a;
            #endregion
            #region Vessel To E-Node Assignment
            this.des = des;
            #endregion

            #region Initialize LP Based Props
            // One CPLEX model per event, each with a maximize objective whose expression optalg
            // fills in before every solve.
            SubPrs = new Cplex[E];
            ReducedCost = new IObjective[E];
            for (int i = 0; i < E; i++)
            {
                SubPrs[i] = new Cplex();
                ReducedCost[i] = SubPrs[i].AddMaximize();
            }


            //Initialize sub-problems
            reducedCosts = new List<ILinearNumExpr>();

            //Initialize Variables
            delta = new INumVar[I, W, E];
            Mdelta = new double[I, W, E];
            ST = new INumVar[W, E];
            cıkıs = new INumVar[I, E];
            z = new INumVar[I, E];
            masterSolver = new Cplex();
            Height = masterSolver.AddMinimize();
            LVdelta = new List<double[, ,]>();
            containVessel = new List<bool[]>();
            #endregion
            // Master row arrays; Theta_le has E - 1 event columns since each of its rows ties an
            // event to the next.
            Beta_k = new IRange[I];
            Alpha_e = new IRange[E];
            Theta_le = new IRange[W, E - 1];
            Eta_l = new IRange[W];
            Pi_le = new IRange[W, E];
            Omega_le = new IRange[W, E];

            beta_k = new double[I];
            alpha_e = new double[E];
            theta_le = new double[W, E - 1];
            eta_l = new double[W];
            pi_le = new double[W, E];
            omega_le = new double[W, E - 1];
            coefSub = new double[I, W, E];

        }
        #region UserDefined Functions
        /// <summary>
        /// Root entry point. Sub-problems must exist before MasterConst, since MasterConst ends
        /// with UpdateSS, which builds expressions over every sub-problem's variables.
        /// </summary>
        public void initiate()
        {
            #region Initialization
            for (int i = 0; (i < E); i++)
            {
                SubProblemVaribles(i);
                SubProblemConst(i);
            }
            MasterConst();
            #endregion
            optalg();
        }
        /// <summary>
        /// Column generation loop for the current node: price all events, add at most one column,
        /// re-solve the master, update the bound and duals, and repeat; afterwards restore fills
        /// Mdelta and MPobj keeps the master value.
        /// </summary>
        private void optalg()
        {//main funtion that process column generation

            // exitFlag is set to true at the start of each pass and only an entering column clears
            // it, so the loop ends once no event prices in or the bound test fires.
            bool exitFlag = false;
            iter = 0;
            while (!exitFlag)//iterate until optimality condition is succeed
            {
                exitFlag = true;
                int enoStar = -1;
                double maxEnter = 0.0001;//initiate value of entering variable
                //READ ME: Entering variable is the sub-problem
                //which has biggest objvalue;
                double[, ,] deltaStar = new double[I, W, E];
                double[,] Sstar = new double[W, E];
                double[] cstar = new double[I];
                double[] zstar = new double[I];

                // Each sub-problem maximises its expression from the latest UpdateSS; its value
                // plus alpha_e[i] is the reduced cost of the best column for event i.
                for (int i = 0; (i < E); i++)//send subproblems and check for biggest objvalue
                {
                    ReducedCost[i].Expr = reducedCosts[i];
                    SubPrs[i].Solve();
                }
                bool masterFlag = true;
                // An infeasible event bars the lower bound for this pass and marks the node
                // infeasible; it clears the pick made so far, but a later event can still set it.
                for (int i = 0; (i < E); i++)
                {
                    if (SubPrs[i].GetStatus() == Cplex.Status.Infeasible)
                    {
                        enoStar = -1;
                        childStat = false;
                        masterFlag = false;
                    }
                    else if ((SubPrs[i].ObjValue + alpha_e[i]) > maxEnter)
                    {
                        // maxEnter climbs to each better value, so the last event to pass holds
                        // the largest; values 0.5 for event 0 and 2.0 for event 2 leave enoStar =
                        // 2.
                        maxEnter = (SubPrs[i].ObjValue + alpha_e[i]);
                        enoStar = i;
                        for (int r = 0; (r < W); r++)
                        {
                            Sstar[r, i] = SubPrs[i].GetValue(ST[r, i]);
                            for (int j = 0; (j < I); j++)
                            {
                                // Rounding turns solver values such as 0.9999999 into exact 0 or
                                // 1, which the equality tests on deltaStar and the bdelta
                                // comparisons in updatedelta need.
                                deltaStar[j, r, i] = Math.Round(SubPrs[i].GetValue(delta[j, r, i]));
                            }
                        }
                        for (int j = 0; (j < I); j++)
                        {
                            cstar[j] = SubPrs[i].GetValue(cıkıs[j, i]);
                            zstar[j] = SubPrs[i].GetValue(z[j, i]);
                        }
                    }
                }
                if (enoStar != -1)
                {
                    exitFlag = false;
                    // The new column copies only event enoStar's slice and leaves every other
                    // event zero, which GenerateNewColumn and restore depend on.
                    double[, ,] deltaV = new double[I, W, E];
                    double[,] Sv = new double[W, E];
                    double[] cV = new double[I];
                    double[] zV = new double[I];
                    // Marks each vessel given any start in this event, for updatedelta's checks on
                    // other events.
                    bool[] containVessel = new bool[I];
                    for (int i = 0; i < cstar.Length; i++)
                    {
                        cV[i] = cstar[i];
                        zV[i] = zstar[i];
                        for (int j = 0; j < W; j++)
                        {
                            Sv[j, enoStar] = Sstar[j, enoStar];
                            deltaV[i, j, enoStar] = deltaStar[i, j, enoStar];
                            if (deltaStar[i, j, enoStar] == 1)
                                containVessel[i] = true;
                        }
                    }
                    Column[] C = GenerateNewColumn(enoStar, deltaV, cV, zV, Sv);
                     Column col = C[0];
                    lambda.Add(masterSolver.NumVar(col, 0, 1)); // Finally all generated columns has added to the Master Problem

                    // Appended in the same order as lambda so that index l - contVarNo finds this
                    // column's data.
                    LVdelta.Add(deltaV);
                    LVevent.Add(enoStar);
                    this.containVessel.Add(containVessel);
                    intVarNo++;
                }
                iter++;
                // Re-solved after each pass so the new column can enter and the duals and
                // artificial values are current.
                masterSolver.Solve();
                // The non-short-circuit & always runs GetChildState, so posArtificial is refreshed
                // even when a sub-problem was infeasible.
                childStat = GetChildState() & masterFlag;

                if (masterFlag)
                {
                    // The bound uses every sub-problem's optimal value, so it is skipped in any
                    // pass with an infeasible event.
                    lowerbound = CalculateLowerBound(lowerbound);
                }
                // Stops when the master value has reached the bound, so no column can lower it, or
                // when the bound already reaches bestObj and the node cannot beat the incumbent.
                if (masterSolver.ObjValue <= lowerbound || lowerbound >= bestObj)
                {
                    exitFlag = true;
                    enoStar = -1;
                }

                // Duals and pricing expressions are refreshed even on the last pass, so they match
                // the final master solution.
                GetDualValue();
                UpdateSS();
            }
            #region Restore
            restore();
            #endregion

            MPobj = masterSolver.GetObjValue();//final master problem value, its a lower bound for our main problem
            //It will be used to build child nodes objective value
            //for child node function will return with final objective value
        }
        /// <summary>
        /// Mdelta sums lambda value times column delta over non-artificial columns; columns at 0.5
        /// and 0.3 that both start vessel 0 at position 2 in event 1 give Mdelta[0,2,1] = 0.8.
        /// Starting at contVarNo skips the artificial columns, which have no LVdelta entry.
        /// </summary>
        private void restore()
        {
            for (int k = 0; (k < E); k++)
            {
                for (int i = 0; (i < W); i++)
                {
                    for (int j = 0; (j < I); j++)
                    {
                        Mdelta[j, i, k] = 0;
                        for (int l = contVarNo; (l < lambda.Count); l++)
                        {
                            Mdelta[j, i, k] = Mdelta[j, i, k] + (masterSolver.GetValue(lambda[l]) * LVdelta[l - contVarNo][j, i, k]);//restore delta values
                        }

                    }

                }
            }
        }
        /// <summary>
        /// Adds master rows, artificial columns and heuristic columns, then solves and prices.
        /// Reading coefficients from GenerateNewColumn, with load meaning the sum of h over vessels
        /// covering a position in an event: Beta_k places each vessel exactly once, Alpha_e allows
        /// one unit of columns per event, Eta_l caps total load per position at BigM, Theta_le
        /// makes the next event's ST at least this ST plus load, Omega_le makes it at least the
        /// load summed up to this event, and Pi_le caps ST plus later loads at BigM.
        /// </summary>
        private void MasterConst()
        {

            for (int i = 0; (i < I); i++)
            {
                // Equality with 1: a column's Beta_k entry counts that vessel's starts within 0 to
                // W - w, so the chosen columns must place each vessel once in total.
                Beta_k[i] = masterSolver.AddRange(1, 1);//add range equation 8
            }
            for (int i = 0; (i < W); i++)
            {
                Eta_l[i] = masterSolver.AddRange(double.MinValue, BigM);//range of equation 10
                for (int j = 0; (j < E); j++)
                {

                    Alpha_e[j] = masterSolver.AddRange(double.MinValue, 1);//range of equation 9
                    // Theta_le and Omega_le tie an event to the next one, so the last event gets
                    // neither.
                    if (j != E - 1)
                    {
                        Theta_le[i, j] = masterSolver.AddRange(double.MinValue, 0);//range of equation 11
                        Omega_le[i, j] = masterSolver.AddRange(double.MinValue, 0);//range of equation 14
                    }
                    Pi_le[i, j] = masterSolver.AddRange(double.MinValue, BigM);//range of equation 12

                }

            }
            // On the call from initiate contVarNo is still 0, so the artificial columns take
            // lambda indices 0 to I - 1, the range GetChildState reads.
            initialLambda1 = contVarNo;
            for (int i = 0; (i < I); i++)
            {
                // Each artificial column meets only its vessel's Beta_k row and the objective,
                // which keeps the master feasible before real columns cover every vessel; its
                // bounds are 0 and double.MaxValue, unlike the 0 to 1 of real columns.
                Column a = masterSolver.Column(Height, 0);
                a = a.And(masterSolver.Column(Beta_k[i], 1));//column for each r.delta_ijk
                a = a.And(masterSolver.Column(Height, 1000));//column for each H
                lambda.Add(masterSolver.NumVar(a, 0, double.MaxValue));
                contVarNo++;
            }
            // Heuristic columns, one per event, give the first solve real columns; the solve,
            // duals and UpdateSS then prepare optalg's first pricing round.
            GenerateInitialSolution();
            masterSolver.Solve();
            GetDualValue();
            UpdateSS();
        }
        //Bu fonksiyon decision variable leri constructure eder.
        private void SubProblemVaribles(int eNo)
        {
            // Each sub-problem owns its own copies of the variables, kept under its event index
            // eNo in delta, ST, cıkıs and z.
            for (int i = 0; (i < I); i++)
            {
                for (int j = 0; (j < W); j++)
                {
                    //Bu dizayn neden cok boyutlu gosterilimde;
                    //delta[i, j, k] --> Bu 3 boyut daki 1. gemi 2. liman 3. event üzerinde ki sahipleri veriyor.
                    //Yani kisaca dusunursek elle iki cizelım. Birincisinde gemiler ikincisinde o gemilerin karşılarina da limanları alip
                    //tablore dokeriz olan bir arrayı; 1 certesi bu tabloda mavı renk 0 bubuda beyaz.
                    //2. tablo dedikmiz yolda eventleri. Aynı renklere gore tabloyu doldururuz.
                    delta[i, j, eNo] = SubPrs[eNo].NumVar(0, 1, NumVarType.Bool, "delta(" + i + "," + j + "," + eNo + ")");

                }
            }
            for (int i = 0; (i < W); i++)
            {
                // ST, c and z are continuous from 0 upward; their names can repeat across events
                // because each event has its own Cplex model.
                ST[i, eNo] = SubPrs[eNo].NumVar(0, double.MaxValue, NumVarType.Float, "ST(" + i + "," + eNo + ")");
            }
            for (int i = 0; (i < I); i++)
            {
                cıkıs[i, eNo] = SubPrs[eNo].NumVar(0, double.MaxValue, NumVarType.Float, "c(" + i + ")");
            }
            for (int i = 0; (i < I); i++)
            {
                z[i, eNo] = SubPrs[eNo].NumVar(0, double.MaxValue, NumVarType.Float, "z(" + i + ")");
            }
        }
        //Bu fonksiyon sub problemlerin const larını olusturur
        private void SubProblemConst(int eNo)
        {

            // At most one vessel covers each position: a start j covers position e when e - w + 1
            // <= j <= e, so for w = 3 and e = 4 the row sums starts 2, 3 and 4, clipped at 0.
            for (int e = 0; e < W; e++)
            {
                ILinearNumExpr c = SubPrs[eNo].LinearNumExpr();// Each and Every W has one assignment
                for (int i = 0; i < I; i++)
                {
                    int QS = e - w[i] + 1;
                    if (QS < 0)
                        QS = 0;
                    for (int j = e; j >= QS; j--)
                    {
                        c.AddTerm(1, delta[i, j, eNo]);
                    }// We add them to the constrainst

                }// We add them to the constrainst
                SubPrs[eNo].AddRange(double.MinValue, c, 1);
            }
            // Each vessel gets at most one start in this event; zero starts leaves it to a column
            // of another event.
            for (int i = 0; i < I; i++)
            {
                ILinearNumExpr c = SubPrs[eNo].LinearNumExpr();
                for (int e = 0; e < W; e++)
                {
                    c.AddTerm(1, delta[i, e, eNo]);
                }
                SubPrs[eNo].AddRange(double.MinValue, c, 1);
            }
            // Starts from e - w + 2 to e cover both e and e + 1; if one is chosen the row reduces
            // to ST[e] <= ST[e + 1], otherwise BigM relaxes it.
            for (int e = 0; e < W - 1; e++)
            {
                ILinearNumExpr c = SubPrs[eNo].LinearNumExpr();
                for (int i = 0; i < I; i++)
                {
                    int QS = e - w[i] + 2;
                    if (QS < 0)
                        QS = 0;
                    for (int j = e; j >= QS; j--)
                    {
                        c.AddTerm(BigM, delta[i, j, eNo]);
                    }// We add them to the constrainst

                }// We add them to the constrainst
                c.AddTerm(-1, ST[e + 1, eNo]);
                c.AddTerm(1, ST[e, eNo]);
                SubPrs[eNo].AddRange(double.MinValue, c, BigM);
            }
            // Mirror row giving ST[e + 1] <= ST[e], so together the positions under one vessel
            // share one start time.
            for (int e = 0; e < W - 1; e++)
            {
                ILinearNumExpr c = SubPrs[eNo].LinearNumExpr();
                for (int i = 0; i < I; i++)
                {
                    int QS = e - w[i] + 2;
                    if (QS < 0)
                        QS = 0;
                    for (int j = e; j >= QS; j--)
                    {
                        c.AddTerm(BigM, delta[i, j, eNo]);
                    }// We add them to the constrainst

                }// We add them to the constrainst
                c.AddTerm(1, ST[e + 1, eNo]);
                c.AddTerm(-1, ST[e, eNo]);
                SubPrs[eNo].AddRange(double.MinValue, c, BigM);
            }
            // ST at a covered position is at least the covering vessel's arrival a; an uncovered
            // position gets only -ST <= 0.
            for (int e = 0; e < W; e++)
            {
                ILinearNumExpr c = SubPrs[eNo].LinearNumExpr();
                c.AddTerm(-1, ST[e, eNo]);
                for (int i = 0; i < I; i++)
                {
                    int QS = e - w[i] + 1;
                    if (QS < 0)
                        QS = 0;
                    for (int j = e; j >= QS; j--)
                    {
                        c.AddTerm(a[i], delta[i, j, eNo]);
                    }// We add them to the constrainst

                }// We add them to the constrainst
                SubPrs[eNo].AddRange(double.MinValue, c, 0);
            }
            // If vessel i covers e, c >= ST[e] + h; if not, BigM turns the row off. With w = 2 a
            // start at 3 applies it at positions 3 and 4.
            for (int i = 0; i < I; i++)
            {
                for (int e = 0; e < W; e++)
                {
                    ILinearNumExpr c = SubPrs[eNo].LinearNumExpr();
                    int QS = e - w[i] + 1;
                    if (QS < 0)
                        QS = 0;
                    for (int j = e; j >= QS; j--)
                    {
                        c.AddTerm(BigM, delta[i, j, eNo]);
                    }// We add them to the constrainst
                    c.AddTerm(1, ST[e, eNo]);
                    c.AddTerm(-1, cıkıs[i, eNo]);
                    SubPrs[eNo].AddRange(double.MinValue, c, BigM - h[i]);
                }
            }
            // Tardiness z >= c - d; its bound of 0 covers early finishes, and the -f z term in the
            // pricing objective keeps z no larger than needed.
            for (int i = 0; (i < I); i++)
            {
                ILinearNumExpr c = SubPrs[eNo].LinearNumExpr();
                c.AddTerm(-1, z[i, eNo]);
                c.AddTerm(1, cıkıs[i, eNo]);
                SubPrs[eNo].AddRange(double.MinValue, c, d[i]);
            }
            // c is forced to 0 when the vessel has no start in this event, so absent vessels add
            // no completion cost.
            for (int i = 0; (i < I); i++)
            {
                ILinearNumExpr c = SubPrs[eNo].LinearNumExpr();
                c.AddTerm(1, cıkıs[i, eNo]);
                for (int k = 0; (k < W); k++)
                {

                    c.AddTerm(-BigM, delta[i, k, eNo]);

                }
                SubPrs[eNo].AddRange(double.MinValue, c, 0);
            }
            // And c is at least a + h when the vessel has a start in this event.
            for (int i = 0; (i < I); i++)
            {
                ILinearNumExpr c = SubPrs[eNo].LinearNumExpr();
                c.AddTerm(-1, cıkıs[i, eNo]);
                for (int k = 0; (k < W); k++)
                {

                    c.AddTerm(a[i] + h[i], delta[i, k, eNo]);

                }
                SubPrs[eNo].AddRange(double.MinValue, c, 0);
            }
            // Only event 0 gets ST >= aMin on every position; with aMin = -1 the row reads -ST <=
            // 1, which ST's lower bound of 0 already meets.
            if (eNo == 0)
            {
                for (int j = 0; (j < W); j++)
                {
                    ILinearNumExpr c = SubPrs[eNo].LinearNumExpr();
                    c.AddTerm(-1, ST[j, eNo]);
                    SubPrs[eNo].AddRange(Double.MinValue, c, -aMin);
                }

            }
        }
        /// <summary>
        /// Builds each event's pricing objective as the dual-weighted column coefficients from
        /// GenerateNewColumn minus the column cost; alpha_e is left out here and added in optalg.
        /// The terms map one to one onto GenerateNewColumn's entries, so a change to either side
        /// must be repeated in the other or pricing and columns disagree.
        /// </summary>
        private void UpdateSS()
        {
            // Cleared first so that list index i again matches event i.
            reducedCosts.Clear();
            for (int i = 0; (i < E); i++)//All reduced costs are added sub problems
            {

                ILinearNumExpr c = SubPrs[i].LinearNumExpr();

                for (int j = 0; (j < I); j++)
                {
                    // Column cost c + f z + f |p - des| enters negatively; with f = 2 and des = 1,
                    // a start at 3 costs 4 per unit of delta.
                    c.AddTerm(-1, cıkıs[j, i]);
                    c.AddTerm(-f[j], z[j, i]);
                    for (int p = 0; (p < W); p++)
                    {
                        c.AddTerm(-f[j] * System.Math.Abs(p - des[j]), delta[j, p, i]);

                        // Starts QS through p cover position p, which is how h enters the rows of
                        // position p.
                        int QS = p - w[j] + 1;
                        if (QS < 0)
                            QS = 0;
                        if (i != E - 1)
                        {
                            for (int l = QS; (l < p + 1); l++)
                            {
                                c.AddTerm(theta_le[p, i] * h[j], delta[j, l, i]);
                            }
                        }


                        for (int l = QS; (l < p + 1); l++)
                        {
                            c.AddTerm(eta_l[p] * h[j], delta[j, l, i]);
                        }
                        // Pi rows for events 0 through i include this event's load, as in
                        // GenerateNewColumn.
                        for (int g = 0; (g < i + 1); g++)
                        {
                            for (int l = QS; (l < p + 1); l++)
                            {
                                c.AddTerm(pi_le[p, g] * h[j], delta[j, l, i]);
                            }
                        }
                        // Omega rows for events i through E - 2 include this event's load.
                        for (int g = i; (g < E - 1); g++)
                        {
                            for (int l = QS; (l < p + 1); l++)
                            {
                                c.AddTerm(omega_le[p, g] * h[j], delta[j, l, i]);
                            }

                        }
                        // Only starts where the vessel fits, 0 to W - w, earn beta_k, matching
                        // sigma in GenerateNewColumn.
                        if (p < W - w[j] + 1)
                        {
                            c.AddTerm(beta_k[j], delta[j, p, i]);
                        }

                    }
                }
                // ST enters Theta of this event with +1 and of the previous event with -1, Pi of
                // this event with +1, and Omega of the previous event with -1; the first and last
                // events drop the side that does not exist.
                for (int p = 0; (p < W); p++)
                {
                    if (i == 0)
                    {
                        c.AddTerm(theta_le[p, i], ST[p, i]);
                    }
                    else if (i == E - 1)
                    {
                        c.AddTerm(-theta_le[p, i - 1], ST[p, i]);
                    }
                    else
                    {
                        c.AddTerm(theta_le[p, i], ST[p, i]);
                        c.AddTerm(-theta_le[p, i - 1], ST[p, i]);
                    }
                    c.AddTerm(pi_le[p, i], ST[p, i]);
                    if (i != 0)
                    {
                        c.AddTerm(-omega_le[p, i - 1], ST[p, i]);

                    }
                }
                reducedCosts.Add(c);

            }
        }//For all E create as reduced cost

        /// <summary>
        /// Builds the master column for a plan of event which from its delta slice, completions,
        /// tardiness and start times; the cost is completion plus f times tardiness plus f times
        /// distance from des. Returns a one-element array holding the column.
        /// </summary>
        private Column[] GenerateNewColumn(int which, double[, ,] deltaVV, double[] cV, double[] zV, double[,] STV)
        {
            Column[] cc = new Column[1];
            double[] sigma = new double[I];
            double[] sigma2 = new double[W];
            double[,] sigma3 = new double[W, E];
            double[,] sigma4 = new double[W, E - 1];
            double constant_sum = 0;
            double distanceCost = 0;
            double[,] sigma5 = new double[W, E - 1];
            for (int i = 0; i < I; i++)
            {
                // cV and zV are zero for vessels the plan does not place, so they add nothing
                // here.
                constant_sum += cV[i] + f[i] * zV[i];
            }
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < W; j++)
                {
                    distanceCost += f[i] * System.Math.Abs(j - des[i]) * deltaVV[i, j, which];
                }
            }
            Column obj = masterSolver.Column(Height, distanceCost + constant_sum);
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < W - w[i] + 1; j++)
                {
                    // Counts starts within 0 to W - w; a start outside that range adds nothing to
                    // Beta_k.
                    sigma[i] += deltaVV[i, j, which];
                }
                obj = obj.And(masterSolver.Column(Beta_k[i], sigma[i]));
            }
            for (int j = 0; j < W; j++)
            {
                for (int i = 0; i < I; i++)
                {
                    int QS = j - w[i] + 1;
                    if (QS < 0)
                        QS = 0;
                    if (which != E - 1)
                    {
                        for (int k = QS; (k < j + 1); k++)
                        {
                            // sigma2 to sigma5 all hold the same load, the sum of h over vessels
                            // covering j; h = 5, w = 2 and a start at 1 give 5 at positions 1 and
                            // 2.
                            sigma5[j, which] += h[i] * deltaVV[i, k, which];
                            sigma4[j, which] += h[i] * deltaVV[i, k, which];
                        }
                    }


                    for (int k = QS; (k < j + 1); k++)
                    {
                        sigma2[j] += h[i] * deltaVV[i, k, which];
                        sigma3[j, which] += h[i] * deltaVV[i, k, which];

                    }
                }
                // Pi rows for events 0 to which get the load, and the row of which also gets ST.
                for (int k = 0; k < which + 1; k++)
                {

                    if (k != which)
                    {
                        obj = obj.And(masterSolver.Column(Pi_le[j, k], sigma3[j, which]));
                    }
                    else if (k == which)
                    {
                        obj = obj.And(masterSolver.Column(Pi_le[j, k], (sigma3[j, which] + STV[j, which])));
                    }
                }
                for (int k = which; k < E - 1; k++)
                {
                    obj = obj.And(masterSolver.Column(Omega_le[j, k], (sigma4[j, which])));
                }
                // Omega of the previous event gets -ST, the start time that row bounds from below.
                if (which != 0)
                {
                    obj = obj.And(masterSolver.Column(Omega_le[j, which - 1], -STV[j, which]));
                }
                obj = obj.And(masterSolver.Column(Eta_l[j], sigma2[j]));
                // Theta entries mirror UpdateSS's ST terms for the first, last and middle events.
                if (which == 0)
                {
                    obj = obj.And(masterSolver.Column(Theta_le[j, which], (sigma5[j, which] + STV[j, which])));
                }
                else if (which == E - 1)
                {
                    obj = obj.And(masterSolver.Column(Theta_le[j, which - 1], -STV[j, which]));
                }
                else
                {
                    obj = obj.And(masterSolver.Column(Theta_le[j, which], (sigma5[j, which] + STV[j, which])));
                    obj = obj.And(masterSolver.Column(Theta_le[j, which - 1], -STV[j, which]));
                }
            }
            // Coefficient 1 in Alpha_e makes all columns of one event share its right side of 1.
            obj = obj.And(masterSolver.Column(Alpha_e[which], 1));
            cc[0] = obj;
            return cc;
        }//when iterteration give us a entering variable
        //Then we generate its column equivalent
        private void GenerateInitialSolution()
        {
            // -1 marks every entry free for RunHeuristic; 0 would forbid it and 1 would force it.
            double[,,] deltah = new double[I, W, E];
            for (int i = 0; i < I; i++)
            {
                for (int j = 0; j < W; j++)
                {
                    for (int k = 0; k < E; k++)
                    {
                        deltah[i, j, k] = -1;
                    }
                }
            }

            //Run the heuristic
            double[,,] newDeltaCol = RunHeuristic(deltah);
            // Must follow RunHeuristic because it reads c and fills zinitial, both copied into the
            // columns below.
            OBJECTIVE = CalculateObjective(newDeltaCol);
            //Create columns and add
            for (int e = 0; e < E; e++)
            {
                bool[] containVessel = new bool[I];
                double[, ,] deltaV = new double[I, W, E];
                double[] cV = new double[I];
                double[] zV = new double[I];
                double[,] Sv = new double[W, E];
                // Only events below E get columns, since the master has rows for E events; starts
                // placed in later heuristic events get no column.
                for (int i = 0; i < I; i++)
                {
                    for (int j = 0; j < W; j++)
                    {
                        Sv[j, e] = T_h[j, e];
                        if (newDeltaCol[i, j, e] == 1)
                        {
                            deltaV[i, j, e] = 1;
                            // c and zinitial are copied only for vessels placed in event e, so
                            // each column carries the cost of its own vessels.
                            cV[i] = c[i];
                            zV[i] = zinitial[i];
                            containVessel[i] = true;
                        }
                    }
                }
                Column[] C = GenerateNewColumn(e, deltaV, cV, zV, Sv);
                Column col = C[0];
                lambda.Add(masterSolver.NumVar(col, 0, 1)); // Finally all generated columns has added to the Master Problem
                LVdelta.Add(deltaV);
                LVevent.Add(e);
                this.containVessel.Add(containVessel);
                intVarNo++;
            }
        }
        private double[, ,] RunHeuristic(double[, ,] deltah)
        {

            //Define Global Variables
            // E + I events are enough: each unfixed vessel opens at most one event past the last
            // one used.
            E_h = E + I;
            delta_h = new double[I, W, E_h];
            sigma_h = new double[W, E_h];
            Sigma_h = new double[I, W, E_h];
            T_h = new double[W, E_h];
            assigned = false;
            c = new double[I];
            zinitial = new double[I];
            // Only the first E events come from the input; the extra events start free.
            for (int i = 0; i < E; i++)
            {
                for (int j = 0; j < I; j++)
                {
                    for (int k = 0; k < W; k++)
                    {
                        delta_h[j, k, i] = deltah[j, k, i];
                    }
                }
            }
            for (int i = E; i < E_h; i++)
            {
                for (int j = 0; j < I; j++)
                {
                    for (int k = 0; k < W; k++)
                    {
                        delta_h[j, k, i] = -1;
                    }
                }
            }
            int lastFixedEvent = 0;
            List<int> vfix = new List<int>();
            List<int> v = new List<int>();
            //Pick all of the fix oriented vessels
            for (int i = 0; i < I; i++)
            {
                v.Add(i);
                for (int j = 0; j < W; j++)
                {
                    for (int k = 0; k < E_h; k++)
                    {
                        // A vessel with any entry fixed to 1 is treated as fixed; setting j and k
                        // to their limits leaves both loops after the first hit, and
                        // lastFixedEvent keeps the latest fixed event.
                        if (delta_h[i, j, k] == 1)
                        {
                            if (lastFixedEvent < k)
                                lastFixedEvent = k;
                            vfix.Add(i);
                            j = W;
                            k = E_h;
                        }
                    }

                }
            }
            // Forced vessels are taken out of v so only the others are placed greedily.
            for (int i = 0; i < vfix.Count; i++)
            {
                v.Remove(vfix[i]);
            }
            Emax = 0;//Number of events
            int Eind = -1;
            int EnoStar = -1;//startegic event
            // Each unfixed vessel starts its search at the highest event index used so far, so
            // events only move forward.
            for (int i = 0; i < v.Count; i++)
            {
                assigned = false;
                EnoStar = Emax;
                while (!assigned)
                {
                    // Eind only grows, so forced vessels of each reached event are laid out before
                    // unforced vessels are tested against it.
                    if (Eind < EnoStar)
                        Eind = EnoStar;
                    // Lays out forced vessels of event Eind: start is the later of arrival and
                    // fixedReadyTime, the latest T_h + h over all earlier events at the positions
                    // they cover.
                    for (int g = 0; g < vfix.Count; g++)
                    {
                        for (int k = 0; k < W; k++)
                        {
                            if (delta_h[vfix[g], k, Eind] == 1)
                            {
                                double fixedReadyTime = 0;
                                if (Eind != 0)
                                {
                                    for (int l = k; l < (k + w[vfix[g]]); l++)
                                    {
                                        for (int t = 1; (t < Eind + 1); t++)
                                        {
                                            for (int j = 0; j < I; j++)
                                            {
                                                // Sigma_h times h is nonzero only for the vessel
                                                // that covered l in that event, so the term is its
                                                // finish; for a cell with no vessel both parts are
                                                // 0.
                                                if (T_h[l, Eind - t] + Sigma_h[j, l, Eind - t] * h[j] > fixedReadyTime)
                                                {
                                                    fixedReadyTime = T_h[l, Eind - t] + Sigma_h[j, l, Eind - t] * h[j];
                                                }
                                            }
                                        }


                                    }
                                }
                                double startTime = 0;
                                if (Eind == 0)
                                {
                                    c[vfix[g]] = a[vfix[g]] + h[vfix[g]];
                                    startTime = a[vfix[g]];
                                }
                                else
                                {
                                    if (fixedReadyTime < a[vfix[g]])
                                        startTime = a[vfix[g]];
                                    else
                                        startTime = fixedReadyTime;

                                    c[vfix[g]] = startTime + h[vfix[g]];
                                }
                                for (int p = k; p < k + w[vfix[g]]; p++)
                                {

                                    T_h[p, Eind] = startTime;
                                    sigma_h[p, Eind] = 1;
                                    Sigma_h[vfix[g], p, Eind] = 1;
                                }
                            }
                        }
                    }
                    double sum_sigma_h = 0;
                    double readyTime = 0;
                    // Checks the desired span des to des + w - 1 in event EnoStar and computes
                    // readyTime there the same way.
                    for (int j = des[v[i]]; j < des[v[i]] + w[v[i]]; j++)
                    {
                        sum_sigma_h += sigma_h[j, EnoStar];
                        if (EnoStar != 0)
                        {
                            for (int t = 1; t < EnoStar + 1; t++)
                            {
                                for (int l = 0; l < I; l++)
                                {
                                    if (T_h[j, EnoStar - t] + Sigma_h[l, j, EnoStar - t] * h[l] > readyTime)
                                    {
                                        readyTime = T_h[j, EnoStar - t] + Sigma_h[l, j, EnoStar - t] * h[l];
                                    }
                                }
                            }
                        }
                    }
                    // Free span: start at the later of arrival and readyTime; a = 4, readyTime 10
                    // and h = 6 give start 10 and c = 16.
                    if (sum_sigma_h == 0 && assigned == false)
                    {
                        double startTime = 0;
                        if (EnoStar == 0)
                        {
                            c[v[i]] = a[v[i]] + h[v[i]];
                            startTime = a[v[i]];
                        }
                        else
                        {
                            if (readyTime < a[v[i]])
                                startTime = a[v[i]];
                            else
                                startTime = readyTime;
                            c[v[i]] = startTime + h[v[i]];
                        }

                        // On time and not forbidden: place at des.
                        if (d[v[i]] - c[v[i]] >= 0 && delta_h[v[i], des[v[i]], EnoStar] != 0)
                        {
                            delta_h[v[i], des[v[i]], EnoStar] = 1;
                            assigned = true;


                            for (int j = des[v[i]]; j < des[v[i]] + w[v[i]]; j++)
                            {

                                T_h[j, EnoStar] = startTime;
                                sigma_h[j, EnoStar] = 1;
                                Sigma_h[v[i], j, EnoStar] = 1;
                            }
                            if (EnoStar > Emax)
                                Emax = EnoStar;//no of columns
                        }
                        else
                        {
                            // Lateness rounded to a whole number by Convert.ToInt16; c = 16 and d
                            // = 13 give 3.
                            int deviation = Convert.ToInt16(c[v[i]] - d[v[i]]);



                            // Exactly one unit late is still placed at des in this event.
                            if (deviation == 1 && delta_h[v[i], des[v[i]], EnoStar] != 0)
                            {
                                delta_h[v[i], des[v[i]], EnoStar] = 1;
                                assigned = true;


                                for (int j = des[v[i]]; j < des[v[i]] + w[v[i]]; j++)
                                {

                                    T_h[j, EnoStar] = startTime;
                                    sigma_h[j, EnoStar] = 1;
                                    Sigma_h[v[i], j, EnoStar] = 1;
                                }
                                if (EnoStar > Emax)
                                    Emax = EnoStar;//no of columns
                            }
                            else if (deviation > 1 && delta_h[v[i], des[v[i]], EnoStar] != 0)
                            {
                                // Later by more than one: look for a shifted span within deviation
                                // positions in an earlier event.
                                FindEmptySpace(EnoStar, deviation, v[i], delta_h);

                            }
                            // If no shifted span was found and des is not forbidden here, des in
                            // EnoStar is used anyway.
                            if (assigned == false && delta_h[v[i], des[v[i]], EnoStar] != 0)
                            {
                                delta_h[v[i], des[v[i]], EnoStar] = 1;
                                assigned = true;


                                for (int j = des[v[i]]; j < des[v[i]] + w[v[i]]; j++)
                                {

                                    T_h[j, EnoStar] = startTime;
                                    sigma_h[j, EnoStar] = 1;
                                    Sigma_h[v[i], j, EnoStar] = 1;
                                }
                                if (EnoStar > Emax)
                                    Emax = EnoStar;//no of columns
                            }
                            // When des is forbidden in this event, search shifts up to 23
                            // positions each way in earlier events; failing that, try the next
                            // event.
                            if (assigned == false && delta_h[v[i], des[v[i]], EnoStar] == 0)
                            {
                                FindEmptySpace(EnoStar, 24, v[i], delta_h);
                                if (!assigned)
                                    EnoStar++;
                            }
                        }
                    }
                    else
                    {
                        // Occupied span: try the next event.
                        EnoStar++;
                    }

                }
            }
            // Forced vessels in events after the last one the loop reached are laid out here; with
            // no unforced vessels EnoStar is still -1, so this covers events 0 to lastFixedEvent.
            if (EnoStar < lastFixedEvent)
            {
                for (int enostar = EnoStar + 1; enostar < lastFixedEvent + 1; enostar++)
                {
                    for (int k = 0; k < vfix.Count; k++)
                    {
                        for (int j = 0; j < W; j++)
                        {
                            if (delta_h[vfix[k], j, enostar] == 1)
                            {
                                double fixedReadyTime = 0;
                                for (int l = j; l < (j + w[vfix[k]]); l++)
                                {

                                    for (int t = 1; (t < enostar + 1); t++)
                                    {
                                        for (int i = 0; i < I; i++)
                                        {
                                            if (T_h[l, enostar - t] + Sigma_h[i, l, enostar - t] * h[i] > fixedReadyTime)
                                            {
                                                fixedReadyTime = T_h[l, enostar - t] + Sigma_h[i, l, enostar - t] * h[i];
                                            }
                                        }
                                    }

                                }
                                double startTime = 0;
                                if (fixedReadyTime < a[vfix[k]])
                                    startTime = a[vfix[k]];
                                else
                                    startTime = fixedReadyTime;

                                c[vfix[k]] = startTime + h[vfix[k]];

                                for (int p = j; p < j + w[vfix[k]]; p++)
                                {

                                    T_h[p, enostar] = startTime;
                                    sigma_h[p, enostar] = 1;
                                    Sigma_h[vfix[k], p, enostar] = 1;
                                }
                            }
                        }
                    }
                }
            }
            return delta_h;

        }
        /// <summary>
        /// Searches spans at des + dev and des - dev, dev from 0 to deviation - 1, in each event
        /// before ee. A span fits when it is free in that event, not forbidden, and the gap from
        /// its ready time to the earliest start recorded there in events T_loc to ee is at least h.
        /// For des 3 the order is 3, 3, then 4, 2, then 5, 1, each over all events; the first fit
        /// places vessel k and sets assigned.
        /// </summary>
        private void FindEmptySpace(int ee, int deviation, int k, double[, ,] delta_h)
        {
            double sum_sigma_st = 0;
            for (int dev = 0; dev < deviation; dev++)
            {
                for (int T_loc = 0; T_loc < ee; T_loc++)
                {
                    List<double> T_locations = new List<double>();
                    double readyTime = 0; double MinT = 0;
                    // Right shift needs the whole span inside W: des + dev <= W - w.
                    if (!assigned && des[k] + dev < W - w[k] + 1)
                    {
                        sum_sigma_st = 0;


                        for (int j = des[k] + dev; j < des[k] + dev + w[k]; j++)
                        {
                            sum_sigma_st += sigma_h[j, T_loc];
                            if (T_loc != 0)
                            {
                                for (int t = 1; t < T_loc + 1; t++)
                                {
                                    for (int i = 0; i < I; i++)
                                    {
                                        if (T_h[j, T_loc - t] + Sigma_h[i, j, T_loc - t] * h[i] > readyTime)
                                        {
                                            readyTime = T_h[j, T_loc - t] + Sigma_h[i, j, T_loc - t] * h[i];
                                        }
                                    }
                                }
                                // Starts of events T_loc to ee at these positions bound how long
                                // the vessel may stay; a start of 0 is not collected.
                                for (int l = T_loc; l <= ee; l++)
                                {
                                    if (T_h[j, l] != 0)
                                        T_locations.Add(T_h[j, l]);
                                }
                            }
                            else
                            {
                                readyTime = 0;
                                for (int l = 0; l <= ee; l++)
                                    if (T_h[j, l] != 0)
                                        T_locations.Add(T_h[j, l]);
                            }
                        }
                        int TCount = T_locations.Count;
                        // With no start collected MinT is 100000, so the gap test becomes
                        // readyTime + h <= 100000.
                        if (TCount == 0)
                            MinT = 100000;
                        else
                            MinT = T_locations.Min();

                        if (readyTime < a[k])
                            readyTime = a[k];


                        if (sum_sigma_st == 0 && (MinT - readyTime) >= h[k] && delta_h[k, des[k] + dev, T_loc] != 0)
                        {

                            double startTime = 0;
                            if (readyTime < a[k])
                                startTime = a[k];
                            else
                                startTime = readyTime;

                            c[k] = startTime + h[k];
                            delta_h[k, des[k] + dev, T_loc] = 1;
                            assigned = true;


                            for (int j = des[k] + dev; j < des[k] + dev + w[k]; j++)
                            {

                                T_h[j, T_loc] = startTime;
                                sigma_h[j, T_loc] = 1;
                                Sigma_h[k, j, T_loc] = 1;
                            }
                            if (T_loc > Emax)
                                Emax = T_loc;

                        }
                    }
                    sum_sigma_st = 0;
                    T_locations.Clear();
                    MinT = 0;
                    readyTime = 0;
                    // Left shift needs des - dev >= 0; for dev 0 this tests des itself a second
                    // time.
                    if (!assigned && des[k] - dev >= 0)
                    {

                        for (int j = des[k] - dev; j < des[k] - dev + w[k]; j++)
                        {
                            sum_sigma_st += sigma_h[j, T_loc];
                            if (T_loc != 0)
                            {
                                for (int t = 1; t < T_loc + 1; t++)
                                {
                                    for (int i = 0; i < I; i++)
                                    {
                                        if (T_h[j, T_loc - t] + Sigma_h[i, j, T_loc - t] * h[i] > readyTime)
                                        {
                                            readyTime = T_h[j, T_loc - t] + Sigma_h[i, j, T_loc - t] * h[i];
                                        }
                                    }
                                }
                                for (int l = T_loc; l <= ee; l++)
                                {
                                    if (T_h[j, l] != 0)
                                        T_locations.Add(T_h[j, l]);
                                }
                            }
                            else
                            {
                                readyTime = 0;
                                for (int l = 0; l <= ee; l++)
                                    if (T_h[j, l] != 0)
                                        T_locations.Add(T_h[j, l]);
                            }
                        }
                        int TCount = T_locations.Count;
                        if (TCount == 0)
                            MinT = 100000;
                        else
                            MinT = T_locations.Min();
                        if (readyTime < a[k])
                            readyTime = a[k];
                        if (sum_sigma_st == 0 && (MinT - readyTime) >= h[k] && delta_h[k, des[k] - dev, T_loc] != 0)
                        {

                            double startTime = 0;
                            if (readyTime < a[k])
                                startTime = a[k];
                            else
                                startTime = readyTime;

                            c[k] = startTime + h[k];
                            delta_h[k, des[k] - dev, T_loc] = 1;
                            assigned = true;


                            for (int j = des[k] - dev; j < des[k] - dev + w[k]; j++)
                            {

                                T_h[j, T_loc] = startTime;
                                sigma_h[j, T_loc] = 1;
                                Sigma_h[k, j, T_loc] = 1;
                            }

                        }
                    }
                    if (assigned && T_loc > Emax)
                        Emax = T_loc;
                    // Setting both counters to their limits ends both loops after the first
                    // placement.
                    if (assigned)
                    {
                        T_loc = ee;
                        dev = deviation;
                    }
                }
            }
        }
        /// <summary>
        /// Objective of the heuristic plan: completion plus f times tardiness plus f times distance
        /// from the desired position. It also fills zinitial and sets bestObj as the first upper
        /// bound when the plan uses no event past the last one.
        /// </summary>
        private double CalculateObjective(double[, ,] delta_h)
        {
            OBJECTIVE = 0;
            for (int i = 0; i < I; i++)
            {
                Console.WriteLine("c(" + i + ")=" + c[i]);
                OBJECTIVE += c[i];
                for (int j = 0; j < W; j++)
                {
                    for (int k = 0; k < E_h; k++)
                    {
                        if (delta_h[i, j, k] == 1)
                        {
                            // zinitial keeps 0 for vessels that finish by d.
                            if (c[i] - d[i] > 0)
                            {
                                OBJECTIVE += f[i] * (c[i] - d[i]);
                                zinitial[i] = c[i] - d[i];

                            }
                            OBJECTIVE += f[i] * System.Math.Abs(des[i] - j);
                        }

                    }
                }
            }
            Console.WriteLine("OBJ=" + OBJECTIVE);
            if (Emax < E) bestObj = OBJECTIVE;//updates best obj. when the plan stays within the E events
            return OBJECTIVE;
        }

        /// <summary>
        /// Copies master duals into the arrays UpdateSS reads, so it must follow a master solve;
        /// Theta and Omega are read only for events before the last, where those rows exist.
        /// </summary>
        private void GetDualValue()
        {
            beta_k = masterSolver.GetDuals(Beta_k);
            alpha_e = masterSolver.GetDuals(Alpha_e);
            for (int i = 0; i < E; i++)
            {
                for (int j = 0; j < W; j++)
                {
                    if (i != E - 1)
                    {
                        theta_le[j, i] = masterSolver.GetDual(Theta_le[j, i]);
                        omega_le[j, i] = masterSolver.GetDual(Omega_le[j, i]);
                    }
                    pi_le[j, i] = masterSolver.GetDual(Pi_le[j, i]);
                    // eta_l is read again for each event, giving the same value each time.
                    eta_l[j] = masterSolver.GetDual(Eta_l[j]);
                }
            }

        }
        /// <summary>
        /// Master value minus the sum over events of the best reduced cost, sub-problem value plus
        /// alpha_e; keeps the larger of this and Lower and rounds up. Master 120.4, reduced costs
        /// summing to 3.1 and Lower 110 give 117.3, then 118.
        /// </summary>
        private double CalculateLowerBound(double Lower)
        {
            double tt = 0;
            double sum = 0;
            for (int i = 0; i < E; i++)
            {
                sum = sum - SubPrs[i].ObjValue - alpha_e[i];
            }
            tt = sum + masterSolver.ObjValue;
            if (Lower < tt)
                Lower = tt;
            Lower = System.Math.Ceiling(Lower);
            return Lower;
        }
        /// <summary>
        /// Re-solves a node after updatedelta changed bounds; column generation runs only when this
        /// solve is optimal, and otherwise childStat keeps the result of the artificial-column
        /// check.
        /// </summary>
        public void childinitiate()
        {
            masterSolver.Solve();
            childStat = GetChildState();
            if (masterSolver.GetStatus() == Cplex.Status.Optimal)
            {
                GetDualValue();
                UpdateSS();
                optalg();
                // A sub-problem that optalg found infeasible keeps the node marked as not feasible.
                childStat = childStat & GetChildState();
            }

        }
        /// <summary>
        /// A node counts as feasible only when every artificial column is at most 0.00001; a value
        /// of 0.3 on vessel 2's column adds 2 to posArtificial and returns false.
        /// </summary>
        private bool GetChildState()
        {
            posArtificial.Clear();
            childStat = true;
            for (int i = 0; i < I; i++)
            {
                double t = masterSolver.GetValue(lambda[initialLambda1 + i]);
                if (t > 0.00001)
                {
                    childStat = false;
                    posArtificial.Add(i);
                }
            }
            return childStat;
        }

        /// <summary>
        /// Sets a node's branching state: stores the bounds and incumbent, writes val at [kk, xx,
        /// ee] into bdelta, which is the caller's array, then bounds lambda and delta from all of
        /// bdelta. childinitiate must follow to solve the node.
        /// </summary>
        public void updatedelta(int[, ,] bdelta, double lowerbound, double sublowerbound, double bestObj, int kk, int xx, int ee, int val)
        {
            this.bestObj = bestObj;
            this.bdelta = bdelta;
            this.lowerbound = lowerbound;
            this.sublowerbound = sublowerbound;
            bdelta[kk, xx, ee] = val;
            // Bounds left by the previous node are opened first, so only this bdelta applies
            // afterwards.
            for (int i = contVarNo; i < lambda.Count; i++)//change all lambdas upper and lowerbound
            {
                lambda[i].LB = 0;
                lambda[i].UB = 1;
            }
            for (int k = 0; k < E; k++)
            {
                for (int j = 0; j < I; j++)
                {
                    for (int i = 0; i < W; i++)
                    {
                        delta[j, i, k].LB = 0;
                        delta[j, i, k].UB = 1;
                    }
                }
            }
            for (int k = 0; k < E; k++)
            {
                for (int j = 0; j < I; j++)
                {
                    for (int i = 0; i < W; i++)
                    {
                        if (bdelta[j, i, k] != -1)
                        {
                            double t = bdelta[j, i, k];
                            // Forbidding an entry closes every column with a 1 there.
                            if (t == 0)
                            {
                                for (int i1 = contVarNo; i1 < lambda.Count; i1++)
                                {
                                    if (LVdelta[i1 - contVarNo][j, i, k] != t)
                                    {
                                        lambda[i1].UB = 0;

                                    }

                                }
                            }
                            else if (t == 1)//in this case we need to look at the vessel
                            {
                                // Forcing an entry closes columns of event k that lack that start
                                // and columns of any other event that place vessel j at all.
                                for (int i1 = contVarNo; i1 < lambda.Count; i1++)
                                {
                                    if (LVevent[i1 - contVarNo] == k)
                                    {
                                        if (LVdelta[i1 - contVarNo][j, i, k] != t)
                                            lambda[i1].UB = 0;
                                    }
                                    else
                                    {
                                        if (LVevent[i1 - contVarNo] != k)
                                        {
                                            if (containVessel[i1 - contVarNo][j])
                                                lambda[i1].UB = 0;
                                        }
                                    }

                                }
                            }
                            // In the sub-problems a 0 closes that delta; a 1 closes every delta of
                            // vessel j in all events, then reopens this one and sets its lower
                            // bound to 1.
                            if (t == 0)
                                delta[j, i, k].UB = 0;
                            else if (t == 1)
                            {

                                for (int l = 0; (l < E); l++)
                                {
                                    for (int m = 0; (m < W); m++)
                                        delta[j, m, l].UB = 0;

                                }
                                delta[j, i, k].UB = 1;
                                delta[j, i, k].LB = 1;
                            }
                        }
                    }
                }
            }

        }

        //Shared Variables
        public double getMPobj()
        {
            return MPobj;
        }
        /// <summary>
        /// Returns the array restore fills in place, so the caller sees the values of later restore
        /// runs too.
        /// </summary>
        public double[, ,] getMdelta()
        {
            return Mdelta;
        }
        /// <summary>
        /// Returns the bdelta passed to the last updatedelta call, or null before any such call.
        /// </summary>
        public int[, ,] getbdelta()
        {
            return bdelta;
        }
        public double getLB()
        {
            return lowerbound;
        }
        public double getsubLB()
        {
            return sublowerbound;
        }
        public double getInitialUB()
        {
            if (Emax >= E)//the plan uses events past the last one: no bound
                return double.MaxValue;
            return OBJECTIVE;
        }
        #endregion

    }

}
