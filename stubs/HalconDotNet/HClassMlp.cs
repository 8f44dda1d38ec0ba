// Stand-in for HALCON's HClassMlp (HALCON can't be had here): a multilayer-perceptron classifier handle.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace HalconDotNet
{
    public class HClassMlp
    {
        internal int NumIn, NumHidden, NumOut;
        /// <summary>Hidden weights [numHidden][numInput + 1] and output weights [numOutput][numHidden + 1], bias last.</summary>
        internal double[][] W1 = new double[0][], W2 = new double[0][];

        public HClassMlp() { }

        /// <summary>
        /// Reads the stand-in's own plain text format (not HALCON's .gmc): numbers separated by white space (lines, spaces
        /// or tabs; invariant culture). First "numInput numHidden numOutput", then the hidden layer's weights, numHidden rows
        /// of numInput + 1 values (bias last), then the output layer's weights, numOutput rows of numHidden + 1 values (bias
        /// last). The hidden layer uses tanh, the output softmax; class i is output i.
        /// </summary>
        public void ReadClassMlp(string fileName)
        {
            var v = File.ReadAllText(fileName).Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
            if (v.Length < 3) throw new FormatException("ReadClassMlp: no header in " + fileName);
            int ni = (int)v[0], nh = (int)v[1], no = (int)v[2];
            if (ni < 1 || nh < 1 || no < 1 || v.Length != 3 + nh * (ni + 1) + no * (nh + 1))
                throw new FormatException("ReadClassMlp: " + fileName + " does not hold " + ni + "-" + nh + "-" + no + " weights");
            NumIn = ni; NumHidden = nh; NumOut = no;
            W1 = Enumerable.Range(0, nh).Select(j => v.Skip(3 + j * (ni + 1)).Take(ni + 1).ToArray()).ToArray();
            W2 = Enumerable.Range(0, no).Select(j => v.Skip(3 + nh * (ni + 1) + j * (nh + 1)).Take(nh + 1).ToArray()).ToArray();
        }

        /// <summary>The most probable class of the input vector and its softmax probability.</summary>
        internal int Classify(double[] x, out double probability)
        {
            if (NumOut == 0) throw new InvalidOperationException("The HClassMlp holds no classifier");
            var h = new double[NumHidden];
            for (int j = 0; j < NumHidden; j++)
            {
                double s = W1[j][NumIn];
                for (int i = 0; i < NumIn; i++) s += W1[j][i] * x[i];
                h[j] = Math.Tanh(s);
            }
            var o = new double[NumOut];
            for (int k = 0; k < NumOut; k++)
            {
                double s = W2[k][NumHidden];
                for (int j = 0; j < NumHidden; j++) s += W2[k][j] * h[j];
                o[k] = s;
            }
            double max = o.Max(), sum = o.Sum(t => Math.Exp(t - max));
            int best = Array.IndexOf(o, max);
            probability = 1 / sum;
            return best;
        }
    }
}
