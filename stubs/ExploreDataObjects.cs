// Stand-in for Analyst's data file libraries.
using System.IO;
using System.Linq;

namespace MSMethodSvrLib
{
    public class IExperiment
    {
        public int MassRangesCount;
    }
}

namespace ExploreDataObjects
{
    public class XYData
    {
        public double[] Points;
        public int Count { get { return Points.Length / 2; } }
    }

    public class FMANChromData
    {
        public string WiffFileName;
        public XYData Data;

        public void GetXYDataObject(ref XYData xydata)
        {
            xydata = Data;
        }
    }

    public class FMANWiffFileControl
    {
        public IFMANWiffFile GetWiffFileObject(string wiffFile, int sample)
        {
            // This stub ignores sample and reads a plain text file, one transition per line of
            // space-separated numbers, rather than a binary WIFF file.
            return new IFMANWiffFile { Transitions = File.ReadAllLines(wiffFile).Select(l => new XYData { Points = l.Split(' ').Select(double.Parse).ToArray() }).ToArray() };
        }
    }

    public class IFMANWiffFile
    {
        public XYData[] Transitions;

        public object GetExperimentObject(int exptNum, int a, int b)
        {
            return new MSMethodSvrLib.IExperiment { MassRangesCount = Transitions.Length };
        }

        public int GetActualNumberOfCycles(int exptNum, int sample)
        {
            return Transitions.Max(t => t.Count);
        }

        public void GetOneSingleIonXIC(int exptNum, int a, int b, int c, int maxScanTime, short transition, double scanTime, FMANChromData xic, out int retVal)
        {
            xic.Data = Transitions[transition];
            retVal = 0;
        }

        public void CloseWiffFile()
        {
        }
    }
}
