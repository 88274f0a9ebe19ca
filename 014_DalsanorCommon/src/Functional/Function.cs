using System;

namespace Dalsanor.Common.Functional
{
    /// <summary>
    /// Provides simple definition of certain Functional programming ops.
    /// </summary>
    public static class Function
    {
        // These are essentially the "high order" functions.
        #region Func
        /// <summary>
        /// Composes two functions into one. The second function is applied to the input value first, and its output is
        /// then used as input for the first function, whose output ends up being the value returned by the composite function.
        /// 
        /// From https://en.wikipedia.org/wiki/Function_composition_(computer_science)
        /// </summary>
        public static Func<T1, T3> Compose<T1, T2, T3>(Func<T2, T3> f, Func<T1, T2> g)
        {
            // Evaluated lazily: neither f nor g runs until the returned delegate is called, and
            // both run on every call.
            return arg => f(g(arg));
        }
        /// <summary>
        /// Composes two functions into one. The second function is applied to the input value first, and its output is
        /// then used as input for the first function, whose output ends up being the value returned by the composite function.
        /// The result is void, i.e. no value is returned, and the function is called for side-effect.
        /// 
        /// From https://en.wikipedia.org/wiki/Function_composition_(computer_science)
        /// </summary>
        public static Action<T1> Compose<T1, T2>(Action<T2> f, Func<T1, T2> g)
        {
            // Same right-to-left order as the Func form; the value g returns is passed to f and
            // then dropped.
            return arg => f(g(arg));
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Func<TR> App<T, TR>(Func<T, TR> f, T p)
        {
            // The fixed arguments are captured when App is called; a reference-type argument is
            // shared, so later changes to that object show through.
            return () => f(p);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Action App<T>(Action<T> f, T p)
        {
            return () => f(p);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Func<T2, TR> App<T1, T2, TR>(Func<T1, T2, TR> f, T1 p)
        {
            // Fixes leading arguments only; the remaining parameters keep their order in the
            // returned delegate.
            return p2 => f(p, p2);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Func<TR> App<T1, T2, TR>(Func<T1, T2, TR> f, T1 p, T2 p2)
        {
            // All arguments fixed, giving a thunk that calls f each time it runs.
            return () => f(p, p2);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Action<T2> App<T1, T2>(Action<T1, T2> f, T1 p)
        {
            return p2 => f(p, p2);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Action App<T1, T2>(Action<T1, T2> f, T1 p, T2 p2)
        {
            return () => f(p, p2);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Func<T2, T3, TR> App<T1, T2, T3, TR>(Func<T1, T2, T3, TR> f, T1 p)
        {
            // The overloads below repeat this pattern up to four arguments, for both Func and
            // Action.
            return (p2, p3) => f(p, p2, p3);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Func<T3, TR> App<T1, T2, T3, TR>(Func<T1, T2, T3, TR> f, T1 p, T2 p2)
        {
            return (p3) => f(p, p2, p3);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Func<TR> App<T1, T2, T3, TR>(Func<T1, T2, T3, TR> f, T1 p, T2 p2, T3 p3)
        {
            return () => f(p, p2, p3);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Action<T2, T3> App<T1, T2, T3>(Action<T1, T2, T3> f, T1 p)
        {
            return (p2, p3) => f(p, p2, p3);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Action<T3> App<T1, T2, T3>(Action<T1, T2, T3> f, T1 p, T2 p2)
        {
            return (p3) => f(p, p2, p3);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Action App<T1, T2, T3>(Action<T1, T2, T3> f, T1 p, T2 p2, T3 p3)
        {
            return () => f(p, p2, p3);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Func<T2, T3, T4, TR> App<T1, T2, T3, T4, TR>(Func<T1, T2, T3, T4, TR> f, T1 p)
        {
            return (p2, p3, p4) => f(p, p2, p3, p4);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Func<T3, T4, TR> App<T1, T2, T3, T4, TR>(Func<T1, T2, T3, T4, TR> f, T1 p, T2 p2)
        {
            return (p3, p4) => f(p, p2, p3, p4);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Func<T4, TR> App<T1, T2, T3, T4, TR>(Func<T1, T2, T3, T4, TR> f, T1 p, T2 p2, T3 p3)
        {
            return (p4) => f(p, p2, p3, p4);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Func<TR> App<T1, T2, T3, T4, TR>(Func<T1, T2, T3, T4, TR> f, T1 p, T2 p2, T3 p3, T4 p4)
        {
            return () => f(p, p2, p3, p4);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Action<T2, T3, T4> App<T1, T2, T3, T4>(Action<T1, T2, T3, T4> f, T1 p)
        {
            return (p2, p3, p4) => f(p, p2, p3, p4);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Action<T3, T4> App<T1, T2, T3, T4>(Action<T1, T2, T3, T4> f, T1 p, T2 p2)
        {
            return (p3, p4) => f(p, p2, p3, p4);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Action<T4> App<T1, T2, T3, T4>(Action<T1, T2, T3, T4> f, T1 p, T2 p2, T3 p3)
        {
            return (p4) => f(p, p2, p3, p4);
        }
        /// <summary>
        /// Partial application.
        /// </summary>
        public static Action App<T1, T2, T3, T4>(Action<T1, T2, T3, T4> f, T1 p, T2 p2, T3 p3, T4 p4)
        {
            return () => f(p, p2, p3, p4);
        }
        #endregion
    }
}
