// Stand-in for IBM CPLEX's Concert .NET API (ILOG.Concert, ILOG.CPLEX), which no registry serves.
// It holds only the members that src/ALG.cs calls, written from those calls. Every Solve is handed
// to Google OR-Tools' LinearSolver: GLOP for a linear model (it gives the duals), SCIP for a model
// with Bool variables.
using System;
using System.Collections.Generic;
using System.Linq;
using Google.OrTools.LinearSolver;

namespace ILOG.Concert
{
    public enum NumVarType { Float, Bool }

    public interface INumVar
    {
        double LB { get; set; }
        double UB { get; set; }
    }

    public interface ILinearNumExpr
    {
        void AddTerm(double coef, INumVar var);
    }

    public interface IRange { }

    public interface IObjective
    {
        ILinearNumExpr Expr { get; set; }
    }

    internal class Var : INumVar
    {
        public double LB { get; set; }
        public double UB { get; set; }
        public bool IsBool;
        public string Name;
    }

    // Terms of equal variables add up; insertion order is kept so that every solve is built alike.
    internal class LinearExpr : ILinearNumExpr
    {
        public readonly Dictionary<Var, double> Terms = new Dictionary<Var, double>();

        public void AddTerm(double coef, INumVar var)
        {
            Terms.TryGetValue((Var)var, out double old);
            Terms[(Var)var] = old + coef;
        }
    }

    internal class Range : IRange
    {
        public double LB, UB;
        public LinearExpr Expr;
    }

    internal class Objective : IObjective
    {
        public bool Maximize;
        public LinearExpr Expr = new LinearExpr();

        ILinearNumExpr IObjective.Expr
        {
            get { return Expr; }
            set { Expr = (LinearExpr)value; }
        }
    }

    // A column is a list of (row or objective, coefficient) pairs; the variable made from it
    // enters each of them with its coefficient.
    public class Column
    {
        internal readonly List<KeyValuePair<LinearExpr, double>> Terms = new List<KeyValuePair<LinearExpr, double>>();

        public Column And(Column other)
        {
            Terms.AddRange(other.Terms);
            return this;
        }
    }
}

namespace ILOG.CPLEX
{
    using ILOG.Concert;

    public class Cplex
    {
        public enum Status { Unknown, Optimal, Infeasible }

        // CPLEX reads a bound of 1e20 or more in size as infinite; a coefficient that is zero up
        // to round-off is left out, as GLOP can call a model infeasible over one.
        const double Infinite = 1e20, Zero = 1e-9;

        readonly List<Range> ranges = new List<Range>();
        Objective objective = new Objective();
        Status status = Status.Unknown;
        Dictionary<Var, double> values = new Dictionary<Var, double>();
        Dictionary<Range, double> duals = new Dictionary<Range, double>();

        public double ObjValue { get; private set; }

        public IObjective AddMinimize()
        {
            return objective = new Objective();
        }

        public IObjective AddMaximize()
        {
            return objective = new Objective { Maximize = true };
        }

        public INumVar NumVar(double lb, double ub, NumVarType type, string name)
        {
            return new Var { LB = lb, UB = ub, IsBool = type == NumVarType.Bool, Name = name };
        }

        public INumVar NumVar(Column column, double lb, double ub)
        {
            Var var = new Var { LB = lb, UB = ub, Name = "" };
            foreach (KeyValuePair<LinearExpr, double> term in column.Terms)
                term.Key.AddTerm(term.Value, var);
            return var;
        }

        public ILinearNumExpr LinearNumExpr()
        {
            return new LinearExpr();
        }

        public IRange AddRange(double lb, double ub)
        {
            return AddRange(lb, new LinearExpr(), ub);
        }

        public IRange AddRange(double lb, ILinearNumExpr expr, double ub)
        {
            Range range = new Range { LB = lb, UB = ub, Expr = (LinearExpr)expr };
            ranges.Add(range);
            return range;
        }

        public Column Column(IObjective obj, double coef)
        {
            return NewColumn(((Objective)obj).Expr, coef);
        }

        public Column Column(IRange range, double coef)
        {
            return NewColumn(((Range)range).Expr, coef);
        }

        static Column NewColumn(LinearExpr expr, double coef)
        {
            Column column = new Column();
            column.Terms.Add(new KeyValuePair<LinearExpr, double>(expr, coef));
            return column;
        }

        // The model is every variable that its objective and rows refer to, whichever Cplex made
        // it, with the bounds that it has now; it is built anew at each solve.
        public void Solve()
        {
            List<Var> vars = ranges.SelectMany(r => r.Expr.Terms.Keys).Concat(objective.Expr.Terms.Keys).Distinct().ToList();
            using (Solver solver = Solver.CreateSolver(vars.Any(v => v.IsBool) ? "SCIP" : "GLOP"))
            {
                Dictionary<Var, Variable> map = vars.ToDictionary(v => v, v => v.IsBool
                    ? solver.MakeIntVar(Bound(v.LB), Bound(v.UB), v.Name)
                    : solver.MakeNumVar(Bound(v.LB), Bound(v.UB), v.Name));
                Dictionary<Range, Constraint> rows = new Dictionary<Range, Constraint>();
                foreach (Range range in ranges)
                {
                    Constraint row = solver.MakeConstraint(Bound(range.LB), Bound(range.UB));
                    foreach (KeyValuePair<Var, double> term in range.Expr.Terms)
                        if (Math.Abs(term.Value) > Zero)
                            row.SetCoefficient(map[term.Key], term.Value);
                    rows[range] = row;
                }
                Google.OrTools.LinearSolver.Objective goal = solver.Objective();
                foreach (KeyValuePair<Var, double> term in objective.Expr.Terms)
                    if (Math.Abs(term.Value) > Zero)
                        goal.SetCoefficient(map[term.Key], term.Value);
                if (objective.Maximize)
                    goal.SetMaximization();
                else
                    goal.SetMinimization();

                Solver.ResultStatus result = solver.Solve();
                status = result == Solver.ResultStatus.OPTIMAL ? Status.Optimal
                    : result == Solver.ResultStatus.INFEASIBLE ? Status.Infeasible : Status.Unknown;
                if (status != Status.Optimal)
                    return;
                ObjValue = goal.Value();
                values = map.ToDictionary(p => p.Key, p => p.Value.SolutionValue());
                // GLOP's dual is the change of the objective per unit of the row's bound, as in
                // CPLEX; a MIP has none.
                if (!solver.IsMip())
                    duals = rows.ToDictionary(p => p.Key, p => p.Value.DualValue());
            }
        }

        static double Bound(double bound)
        {
            return bound >= Infinite ? double.PositiveInfinity : bound <= -Infinite ? double.NegativeInfinity : bound;
        }

        public Status GetStatus()
        {
            return status;
        }

        public double GetObjValue()
        {
            return ObjValue;
        }

        public double GetValue(INumVar var)
        {
            return values[(Var)var];
        }

        public double[] GetDuals(IRange[] ranges)
        {
            return ranges.Select(GetDual).ToArray();
        }

        public double GetDual(IRange range)
        {
            return duals[(Range)range];
        }
    }
}
