/*
 * InStackProfiler records sections per thread as a tree. StartSection opens a child of the current
 * section, and EndSection closes it. Repeated names under one parent are counted together.
 * DumpThreadStack walks the tree of the calling thread and passes each finished node to a callback
 * with its depth, name, time in microseconds and count. It produces nothing while Enabled is
 * false.
 */
using System.Collections.Generic;
using System.Threading;
using BRARERIX.Helper;
using Xunit;

namespace Tests.Part008
{
    public class InStackProfilerTests
    {
        // Runs on a fresh thread so the section tree belongs to this test alone.
        static List<string> RunAndDump(bool enabled)
        {
            var lines = new List<string>();
            // Every profiler call, the dump included, must run on this thread, since the dump only
            // sees the calling thread's sections.
            var t = new Thread(() =>
            {
                InStackProfiler.StartSection("outer");
                InStackProfiler.StartSection("inner");
                InStackProfiler.EndSection();
                InStackProfiler.StartSection("inner");
                InStackProfiler.EndSection();
                InStackProfiler.EndSection();
                // Opened and never ended, so the dump leaves it out.
                InStackProfiler.StartSection("open");

                // Enabled is set after the sections are recorded, so it is the dump itself that
                // checks the flag.
                InStackProfiler.Enabled = enabled;
                InStackProfiler.DumpThreadStack((depth, name, us, count) => lines.Add(depth + ":" + name + ":" + count));
            });
            t.Start();
            // Join makes `lines` complete before it is returned.
            t.Join();
            return lines;
        }

        [Fact]
        public void Sections_NestAndCount_UnfinishedSkipped_DisabledDumpsNothing()
        {
            // `outer` is at depth 0 and seen once. Both `inner` sections merge into one node at
            // depth 1 with count 2.
            Assert.Equal(new[] { "0:outer:1", "1:inner:2" }, RunAndDump(true));
            Assert.Empty(RunAndDump(false));
        }
    }
}
