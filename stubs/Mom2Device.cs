/*
 * Stand-in for the MOM2 micro-ohmmeter, for the tests only.
 *
 * A test starts it: it makes a pty pair with socat in a temporary folder, hands the program's
 * end to the test as PortName and answers on the other end every command of the MOM2 serial
 * protocol in the form that MomMessages decodes. Its state is public: what is written reads back,
 * measured values are computed from what is connected and the factor each command carries
 * (a reading is scaled by factor / NominalFactor, so a corrected factor measures the reference),
 * and a test can set the answer to the next command of a kind, or silence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Mom2Win.Stubs
{
    public class Mom2Device : IDisposable
    {
        public const int NominalFactor = 10000;

        public class User
        {
            public int LogMode, PfMode, PfUnit, PfLimit = 1, IMin = 50, ExecutionState = 1;
        }

        public class Record
        {
            public int Rec;
            public string Label;
            public DateTime Time;
            public int IMin, IMax, IMinLimit, Resistance, PfMode, PfLimit, PfUnit, MeasureTime;
        }

        // what the instrument stores
        public string SerialNumber = "1234567";
        public string SoftwareVersion = "R02";
        public string SoftwareRevision = "B";
        public TimeSpan ClockOffset = TimeSpan.Zero;             // instrument clock - PC clock
        public int[] VoltageFactors = { 9900, 9900, 9900 };
        public int[] CurrentFactors = { 9900, 9900, 9900 };
        public long CalibrationTime;                              // unix time, 0 = never calibrated
        public int BatteryWorkingFactor = 9800;
        public int BatteryStoredFactor = 9800;
        public bool LoopExecution;
        public User[] Users = { new User(), new User(), new User() };
        public List<Record> Records = new List<Record>();
        public int RecordsPerAnswer = 3;

        // what is connected
        public double AppliedVoltage;                             // in 1/3000 mV
        public double ShuntResistance = 1.0;                      // mΩ
        public double InternalResistance = 9.0;                   // mΩ
        public double BatteryVoltage = 12000;                     // mV
        public int CapVoltage = 1000;                             // mV
        public int[] VoltageRangeMax = { 2500 * 3000, 250 * 3000, 25 * 3000 / 2 };

        // what the test makes happen
        public volatile bool Silent;

        public string PortName { get; private set; }

        private readonly Dictionary<string, string> nextAnswers = new Dictionary<string, string>();
        private readonly string folder;
        private readonly Process socat;
        private readonly FileStream stream;
        private readonly Thread reader;
        private string lastAnswer = "";
        private readonly List<string> received = new List<string>();

        public Mom2Device()
        {
            folder = Path.Combine(Path.GetTempPath(), "mom2-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            PortName = Path.Combine(folder, "mom2");
            string device = Path.Combine(folder, "device");

            ProcessStartInfo psi = new ProcessStartInfo("socat");
            psi.ArgumentList.Add("pty,rawer,echo=0,ignoreeof,link=" + PortName);
            psi.ArgumentList.Add("pty,rawer,echo=0,link=" + device);
            psi.UseShellExecute = false;
            socat = Process.Start(psi);
            for (int i = 0; i < 100 && !(File.Exists(PortName) && File.Exists(device)); i++)
            {
                Thread.Sleep(50);
            }
            stream = new FileStream(device, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            reader = new Thread(readCommands) { IsBackground = true, Name = "Mom2Device" };
            reader.Start();
        }

        /// <summary>
        /// The next command of this kind (its three letters, or "" for any) is answered with answer;
        /// with null it is carried out but its answer is lost, until the empty line asks for it again.
        /// </summary>
        public void AnswerNext(string command, string answer)
        {
            lock (this)
                nextAnswers[command] = answer;
        }

        public int RecordCount
        {
            get { lock (this) return Records.Count; }
        }

        /// <summary>
        /// Every command received so far, in order.
        /// </summary>
        public string[] Received
        {
            get { lock (this) return received.ToArray(); }
        }

        private void readCommands()
        {
            StringBuilder line = new StringBuilder();
            byte[] buffer = new byte[256];
            try
            {
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        char c = (char)buffer[i];
                        if (c != '\r')
                        {
                            line.Append(c);
                            continue;
                        }
                        string answer = answerTo(line.ToString());
                        line.Clear();
                        if (answer != null)
                        {
                            byte[] bytes = Encoding.ASCII.GetBytes(answer + "\r");
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Flush();
                        }
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        private string answerTo(string command)
        {
            lock (this)
            {
                if (Silent)
                {
                    return null;
                }
                if (command.Trim().Length == 0)
                {
                    return lastAnswer;    // asked again after silence
                }
                received.Add(command);
                string[] w = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string name = w[0];
                string answer;
                string key = nextAnswers.ContainsKey(name) ? name : "";
                if (nextAnswers.TryGetValue(key, out answer) && answer != null)
                {
                    nextAnswers.Remove(key);
                }
                else
                {
                    long v;
                    try
                    {
                        answer = execute(name, w.Skip(1).Select(x => long.TryParse(x, out v) ? v : long.MinValue).ToArray());
                    }
                    catch (SystemException)
                    {
                        answer = "2";    // missing or bad argument
                    }
                }
                lastAnswer = answer;
                return nextAnswers.Remove(key) ? null : answer;    // a null answer set for it: the answer is lost
            }
        }

        private static bool validFactor(long f)
        {
            return f > 0 && f < 65536;
        }

        private string execute(string name, long[] a)
        {
            switch (name)
            {
                case "srs":
                    return "0 " + SerialNumber;
                case "srv":
                    return "0 " + SoftwareVersion + " " + SoftwareRevision;
                case "sws":
                    if (a[0] < 1 || a[0] >= 10000000) return "2";
                    SerialNumber = a[0].ToString();
                    return "0";
                case "rtg":
                    return "0 " + DateTime.Now.Add(ClockOffset).ToString("yy MM dd HH mm ss", CultureInfo.InvariantCulture);
                case "rts":
                    ClockOffset = new DateTime(2000 + (int)a[0], (int)a[1], (int)a[2], (int)a[3], (int)a[4], (int)a[5]).Subtract(DateTime.Now);
                    return "0";
                case "cru":
                    return "0 " + a[0] + " " + VoltageRangeMax[a[0]] + " " + VoltageFactors[a[0]];
                case "cri":
                    return "0 " + a[0] + " 350000 " + CurrentFactors[a[0]];
                case "cwu":
                case "cwi":
                    if (!validFactor(a[1])) return "2";
                    (name == "cwu" ? VoltageFactors : CurrentFactors)[a[0]] = (int)a[1];
                    return "0";
                case "crt":
                    return "0 " + CalibrationTime;
                case "cwt":
                    CalibrationTime = a[0];
                    return "0";
                case "cmv":
                    if (!validFactor(a[1])) return "2";
                    long u = (long)Math.Round(AppliedVoltage * a[1] / NominalFactor);
                    if (u > VoltageRangeMax[a[0]]) return "3 1";
                    return "0 " + u + " " + u + " " + u + " " + u + " " + a[1] + " 0 1";
                case "cmr":
                case "dmr":
                    if (!validFactor(a[3])) return "2";
                    double current = CapVoltage / (InternalResistance + ShuntResistance);   // A
                    long mA = (long)Math.Round(current * 1000);
                    long uV = (long)Math.Round(current * ShuntResistance * 1000);
                    long r = (long)Math.Round(ShuntResistance * 1000 * NominalFactor / a[3]);
                    return "0 " + r + " 0 " + mA + " " + mA + " " + uV + " " + uV + " " + r + " 1";
                case "cms":
                    if (a[0] == 0) return "0 " + (long)Math.Round(BatteryVoltage * BatteryWorkingFactor / NominalFactor);
                    return "0 " + CapVoltage / 10;
                case "cpl":
                case "cpd":
                    CapVoltage = (int)a[0];
                    return "0";
                case "crs":
                    return "0 " + BatteryWorkingFactor;
                case "cws":
                case "ces":
                    if (!validFactor(a[0])) return "2";
                    BatteryWorkingFactor = (int)a[0];
                    if (name == "ces") BatteryStoredFactor = (int)a[0];
                    return "0";
                case "swx":
                    if (a[0] != 0 && a[0] != 1) return "2";
                    LoopExecution = a[0] == 1;
                    return "0";
                case "sru":
                    User s = Users[a[0]];
                    return "0 " + s.LogMode + " 0 0 " + s.PfMode + " " + s.PfLimit + " " + s.PfUnit + " " + s.IMin + " " + s.ExecutionState;
                case "swu":
                    Users[a[0]] = new User { LogMode = (int)a[1], PfMode = (int)a[2], PfUnit = (int)a[3], PfLimit = (int)a[4], IMin = (int)a[5], ExecutionState = (int)a[6] };
                    return "0";
                case "mrs":
                    return "0 " + Records.Count;
                case "mrm":
                    List<Record> found = Records.Where(x => x.Rec >= a[0]).OrderBy(x => x.Rec).Take(RecordsPerAnswer).ToList();
                    if (found.Count == 0) return "7";
                    StringBuilder sb = new StringBuilder("0 " + found.Count + " ");
                    foreach (Record x in found)
                    {
                        sb.Append(x.Rec + " " + x.Label + " " + x.Time.ToString("yy MM dd HH mm ss", CultureInfo.InvariantCulture)
                            + " " + x.IMin + " " + x.IMax + " " + x.IMinLimit + " " + x.Resistance + " " + x.PfMode
                            + " " + x.PfLimit + " " + x.PfUnit + " " + x.MeasureTime + " ");
                    }
                    return sb.ToString();
                case "mdx":
                    Record first = Records.Where(x => x.Rec >= a[0]).OrderBy(x => x.Rec).FirstOrDefault();
                    if (first == null) return "7";
                    Records.Remove(first);
                    return "0 " + first.Rec;
                case "mdl":
                    return Records.RemoveAll(x => x.Rec == a[0]) > 0 ? "0" : "7";
                default:
                    return "1";
            }
        }

        public void Dispose()
        {
            try
            {
                socat.Kill();
                socat.WaitForExit();
            }
            catch (InvalidOperationException) { }
            stream.Dispose();
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException) { }
        }
    }
}
