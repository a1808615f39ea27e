// Plain stand-in for the outside 3D game benchmarks PolyTest.exe and GameTest.exe (XNA renderers,
// not rebuilt here). Like them, it takes the test duration in milliseconds as its argument and
// exits with its score times 1000, which is how Jalrerel's GameTest reads it. It renders nothing:
// it transforms triangles in software for the duration and scores the triangles per millisecond.
using System;
using System.Diagnostics;

static class Program
{
    static int Main(string[] args)
    {
        int duration;
        if (args.Length < 1 || !int.TryParse(args[0], out duration) || duration <= 0)
            return 0;

        Stopwatch watch = Stopwatch.StartNew();
        long triangles = 0;
        double x = 1, y = 2, z = 3, angle = 0.01, c = Math.Cos(angle), s = Math.Sin(angle);
        while (watch.ElapsedMilliseconds < duration)
        {
            for (int i = 0; i < 3000; i++)
            {
                double nx = x * c - y * s;
                y = x * s + y * c;
                x = nx;
                z = z * c + x * s;
            }
            triangles += 1000;
        }
        double perMs = triangles / (double)watch.ElapsedMilliseconds + (x + y + z) * 1e-12;
        return (int)Math.Max(1, Math.Min(int.MaxValue, perMs));
    }
}
