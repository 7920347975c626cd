/*
 * Times nested code sections separately on each thread and reports the results as a tree. Each
 * thread lazily gets its own ThreadLocalNodes, which keeps a tree of SectionNode objects rooted at
 * "Root_" plus the thread name, along with a pointer to the current node. StartSection moves down
 * into a named child, creating it on first use, and starts that child's stopwatch. EndSection
 * stops the current node's stopwatch, counts the call and moves back to the parent, so calls must
 * be paired and nested. DumpThreadStack walks the tree depth-first and hands each reported
 * section's accumulated microseconds and call count to a callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using Util;

namespace BRARERIX.Helper
{
    public static class InStackProfiler
    {
        public static void StartSection(string name)
        {
            RootNode.Value.StartSection(name);
        }

        public static void EndSection()
        {
            RootNode.Value.EndSection();
        }

        public static void Reset()
        {
            RootNode.Value.Reset();
        }

        /// <summary>
        /// Only DumpThreadStack checks this flag; StartSection, EndSection and Reset record or
        /// clear timings whatever its value.
        /// </summary>
        public static bool Enabled { get; set; }

        public static void DumpThreadStack(DumpCallback dumpOperator)
        {
            if (!Enabled)
            {
                return;
            }

            RootNode.Value.DumpThreadStack(dumpOperator);
        }

        /// <summary>
        /// The factory builds one tree on a thread's first call, so each thread only touches its
        /// own tree, and the root is named after the thread at that moment.
        /// </summary>
        private static ThreadLocal<ThreadLocalNodes> RootNode = new ThreadLocal<ThreadLocalNodes>(() => new ThreadLocalNodes());

        private class SectionNode
        {
            public SectionNode Parent;
            public string Name;

            /// <summary>
            /// Counts finished StopTimer calls; Dump skips a node while this is still zero, so a
            /// section that was started but never ended is not reported, though its children still
            /// are.
            /// </summary>
            private int CallCount;

            /// <summary>
            /// Keyed by name, so starting the same name twice under the same parent reuses one node
            /// and adds to its time and count.
            /// </summary>
            public Dictionary<string, SectionNode> SubNodes = new Dictionary<string, SectionNode>();

            private Stopwatch Timer = new Stopwatch();

            public SectionNode(SectionNode parent, string name)
            {
                Parent = parent;
                Name = name;
            }

            public void StartTimer()
            {
                Timer.Start();
            }

            public void StopTimer()
            {
                Timer.Stop();
                CallCount++;
            }

            public void Reset()
            {
                Timer.Reset();
                CallCount = 0;

                foreach(var n in SubNodes.Values)
                {
                    n.Reset();
                }
            }

            /// <summary>
            /// Returns the child so the caller can make it the current node; the child's stopwatch
            /// keeps accumulating across repeated start and stop pairs.
            /// </summary>
            public SectionNode StartSubSection(string name)
            {
                SectionNode node;
                if (!SubNodes.TryGetValue(name, out node))
                {
                    node = new SectionNode(this, name);
                    SubNodes.Add(name, node);
                }

                node.StartTimer();

                return node;
            }

            /// <summary>
            /// Stops this node rather than a child and hands back the parent, so ending a section
            /// always climbs exactly one level.
            /// </summary>
            public SectionNode StopSubSection()
            {
                StopTimer();

                return Parent;
            }

            public void Dump(int depth, DumpCallback cb)
            {
                // The root has no parent and is never reported; only its descendants are.
                if (Parent != null && CallCount > 0)
                {
                    // Multiplying before dividing keeps integer precision: 25,000 ticks at a
                    // Frequency of 10,000,000 give 25,000 * 1,000,000 / 10,000,000 = 2,500
                    // microseconds.
                    var timeInUs = Timer.ElapsedTicks * ((1000) * (1000)) / (Stopwatch.Frequency);

                    cb(depth, Name, timeInUs, CallCount);
                }

                foreach(var n in SubNodes.Values)
                {
                    n.Dump(depth + 1, cb);
                }
            }
            
        }

        // Per thread node information
        private class ThreadLocalNodes
        {
            private SectionNode RootNode;
            private SectionNode CurrentNode;

            public ThreadLocalNodes()
            {
                CurrentNode = RootNode = new SectionNode(null, "Root_" + Thread.CurrentThread.Name);
            }

            internal void StartSection(string name)
            {
                try
                {
                    // Exceptions are written to the log instead of being rethrown, so profiling
                    // calls do not pass errors up to the timed code.
                    CurrentNode = CurrentNode.StartSubSection(name);
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex);
                }
            }

            internal void EndSection()
            {
                try
                {
                    CurrentNode = CurrentNode.StopSubSection();
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex);
                }
            }

            internal void Reset()
            {
                try
                {
                    RootNode.Reset();
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex);
                }
            }
            
            internal void DumpThreadStack(DumpCallback dumpOperator)
            {
                try
                {
                    var node = RootNode;

                    // Move to top node
                    while(node.Parent != null)
                    {
                        node = node.Parent;
                    }

                    // Starting at -1 gives the first-level sections depth 0, because Dump does not
                    // report the root.
                    node.Dump(-1, dumpOperator);
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Receives the tree depth, the section name, the total time over all calls in
        /// microseconds, and the number of completed calls.
        /// </summary>
        public delegate void DumpCallback(int depth, string sectionName, long accumulatedTimeInMicroSeconds, int callCount);
    }
}
