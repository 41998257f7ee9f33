using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using IMom2WinModel;

namespace Mom2WinModel
{
    public class MomMessages
    {
        /// <summary>
        /// Real-time-clock:
        /// Answer OK:
        /// 0 ymmddhhmmss
        /// </summary>
        /// <param name="response"></param>
        /// <param name="momtime"></param>
        /// <returns></returns>
        public static bool decode_rtg_response(string response, out string momtime)
        {
            // Everything after "0 " up to the end of the line is returned unparsed.
            string pattern = @"0 (?<momtime>.*)$";
            Match m = match(response, pattern);
            if (m.Success)
            {
                momtime = m.Groups["momtime"].ToString();
                return true;
            }
            momtime = "";
            return false;
        }

        /// <summary>
        /// Charging Recording Unit
        /// Answer: 
        /// Status  Gain    MaxU    Factor[SP]
        /// (See xml file Kommandolista.xml for an explanation of the properties.)    
        /// </summary>
        /// <param name="response"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        public static bool decode_cru_response(string response, out int factor)
        {
            string pattern = @"(?<Status>\d)\s+(?<Gain>-?\d+)\s+(?<MaxU>-?\d+)\s+(?<Factor>-?\d+)\s*";
            Match m = match(response, pattern);
            if (m.Success)
            {
                // Only Factor is returned. Status, Gain and MaxU are required for the match but
                // dropped.
                factor = int.Parse(m.Groups["Factor"].ToString());
                return true;
            }
            factor = -1;
            return false;
        }

        /// <summary>
        /// Charging Recording Unit
        /// Answer: 
        /// Status  Gain    MaxI    CalibrationFactor[SP]
        /// (See xml file Kommandolista.xml for an explanation of the properties.)    
        /// </summary>
        /// <param name="response"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        public static bool decode_cri_response(string response, out int factor)
        {
            string pattern = @"(?<Status>\d)\s+(?<Gain>-?\d+)\s+(?<MaxI>-?\d+)\s+(?<CalibrationFactor>-?\d+)\s*$";
            Match m = match(response, pattern);
            if (m.Success)
            {
                factor = int.Parse(m.Groups["CalibrationFactor"].ToString());
                return true;
            }
            factor = -1;
            return false;

        }

        /// <summary>
        /// Charging Recording Time
        /// Answer: 
        /// Status  UnixTime[L]
        /// (See xml file Kommandolista.xml for an explanation of the properties.)    
        /// </summary>
        /// <param name="response"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        public static bool decode_crt_response(string response, out string ut)
        {
            ut = "";
            string pattern = @"(?<Status>\d)\s+(?<UnixTime>-?\d+)\s*$";
            Match m = match(response, pattern);
            if (m.Success)
            {
                string status = m.Groups["Status"].ToString();
                if (!status.Equals("0"))
                {
                    return false;
                }
                // UnixTime is returned as text, so a value beyond int range does not throw here. A
                // nonzero status leaves ut empty.
                ut = m.Groups["UnixTime"].ToString();
                return true;
            }
            return false;

        }

        /// <summary>
        /// Charging Measure Voltage
        /// Answer: 
        /// Status  Voltage MaxU    MinU    SumU    CalibrationFactor[SP]   
        /// Offset[SP]      Iterations
        /// (See xml file Kommandolista.xml for an explanation of the properties.)
        /// </summary>
        /// <param name="response"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        public static bool decode_cmv_response(string response, out int voltage)
        {
            string pattern = @"(?<Status>\d)\s+(?<Voltage>-?\d+)\s+(?<MaxU>-?\d+)\s+(?<MinU>-?\d+)\s+(?<SumU>-?\d+)\s+(?<CalibrationFactor>-?\d+)\s+(?<Offset>-?\d+)\s+(?<Iterations>-?\d+)\s*$";
            Match m = match(response, pattern);
            if (m.Success)
            {
                voltage = int.Parse(m.Groups["Voltage"].ToString());
                return true;
            }
            voltage = -1;
            return false;
        }

        /// <summary>
        /// At start of a command "2xxx" indicates that some parameter
        /// in the command was wrong. (Like if for instance the serial number of
        /// the MOM-device handed over in the command string does not match the 
        /// serial number of the device).
        /// Answer: 2
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public static bool isParameterError(string response)
        {
            // The (\s|\z) tail makes "2" alone or "2 ..." match, but not "20".
            string pattern = @"^\s*2(\s|\z)";
            Match m = match(response, pattern);
            if (m.Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Is voltage too high? Let the Charging device recover and then try again.
        /// Please consult application notes, see instruction video.
        /// Answer: 
        /// 3   1 ###
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public static bool isVoltageOverflow(string response)
        {
            // Only the exact answer "3 1" matches, with any whitespace between and around the
            // digits. Extra fields make it fail.
            string pattern = @"^\s*3\s+1\s*$";
            Match m = match(response, pattern);
            if (m.Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Is current too high? Let the Charging device recover and then try again.
        /// Please consult application notes, see instruction video.
        /// Answer: 
        /// 3   2 ###
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public static bool isCurrentOverflow(string response)
        {
            string pattern = @"^\s*3\s+2\s*$";
            Match m = match(response, pattern);
            if (m.Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 4 > Charging in execution
        /// Charging is on going, any Charging command other than CVE (interrupt Charging) gives this answer.
        /// Start queries ('charging device busy') are answered like this.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public static bool isCharging(string response)
        {
            string pattern = @"^\s*4(\s|\z)";
            Match m = match(response, pattern);
            if (m.Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if teh answer starts with 0 to indicate OK.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public static bool isOK(string response)
        {
            string pattern = @"^\s*0(\s|\z)";
            Match m = match(response, pattern);
            if (m.Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Set unaffected values to -1
        /// </summary>
        /// <param name="response"></param>
        /// <param name="logMode"></param>
        /// <param name="pfMode"></param>
        /// <param name="pfUnit"></param>
        /// <param name="pfLimit"></param>
        /// <param name="iMin"></param>
        /// <param name="executionState"></param>
        /// <returns></returns>
        public static bool decode_sru_response(string response, out int logMode, out int pfMode, out int pfUnit, out int pfLimit, out int iMin, out int executionState)
        {
            // LUBM and LULM must be present for the match but are not returned. Single-digit
            // fields cannot overflow int.Parse. PFlimit and IMin can overflow if the device sends
            // more digits than an int holds.
            string pattern = @"(?<Status>\d)\s+(?<LogMode>\d)\s+(?<LUBM>\w+)\s+(?<LULM>\d+)\s+(?<PFmode>\d)\s+(?<PFlimit>\d+)\s+(?<PFunit>\d)\s+(?<IMin>\d+)\s+(?<ExecutionState>\d)\s*$";
            Match m = match(response, pattern);
            if (m.Success)
            {
                logMode = int.Parse(m.Groups["LogMode"].ToString());
                pfMode = int.Parse(m.Groups["PFmode"].ToString());
                pfUnit = int.Parse(m.Groups["PFunit"].ToString());
                pfLimit = int.Parse(m.Groups["PFlimit"].ToString());
                iMin = int.Parse(m.Groups["IMin"].ToString());
                executionState = int.Parse(m.Groups["ExecutionState"].ToString());

                return true;
            }
            logMode = -1;
            pfMode = -1;
            pfUnit = -1;
            pfLimit = -1;
            iMin = -1;
            executionState = -1;
            return false;
        }

        /// <summary>
        /// Charging battery system voltage.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="batteryVoltage"></param>
        /// <returns></returns>
        public static bool decode_cms_response(string response, out int batteryVoltage)
        {
            string pattern = @"0\s+(?<Value>\d+)\s*$";
            Match m = match(response, pattern);
            if (m.Success)
            {
                batteryVoltage = int.Parse(m.Groups["Value"].ToString());
                return true;
            }
            batteryVoltage = -1;
            return false;
        }

        /// <summary>
        /// Charging Level 10a
        /// </summary>
        /// <param name="response"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        public static bool decode_crs_response(string response, out int factor)
        {
            string pattern = @"0\s+(?<Value>\d+)\s*$";
            Match m = match(response, pattern);
            if (m.Success)
            {
                factor = int.Parse(m.Groups["Value"].ToString());
                return true;
            }
            factor = -1;
            return false;
        }

        /// <summary>
        /// Serial number as asked for.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        public static bool decode_srs_response(string response, out string serialNo)
        {
            string pattern = @"(?<Status>\d)\s+(?<SerialNo>\d+)";
            Match m = match(response, pattern);
            if (m.Success)
            {
                // The serial number stays a string so leading zeros are kept. Any text after it is
                // ignored.
                serialNo = m.Groups["SerialNo"].ToString();
                return true;
            }
            serialNo = "";
            return false;
        }

        /// <summary>
        /// MOM2 Software version and revision. Made to the analyzing application 
        /// for presentation to the user.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="mom2swVersion"></param>
        /// <param name="swRevision"></param>
        /// <returns></returns>
        public static bool decode_srv_response(string response, out string mom2swVersion, out string swRevision)
        {
            string pattern = @"(?<Status>\d)\s+(?<Major>\w+)\s+(?<Minor>\w+)(\s|\z)";
            Match m = match(response, pattern);
            if (m.Success)
            {
                // Both parts are matched by \w+, so they may contain letters, and they are
                // returned as text.
                mom2swVersion = m.Groups["Major"].ToString();
                swRevision = m.Groups["Minor"].ToString();
                return true;
            }
            mom2swVersion = "";
            swRevision = "";
            return false;
        }

        /// <summary>
        /// Use Regex to identify pattern.
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static Match match(string expression, string pattern)
        {
            // A new Regex is built on every call with default options. Matching is case-sensitive,
            // '.' does not cross a newline, and '$' also matches before a final newline.
            Regex r = new Regex(pattern);
            Match m = r.Match(expression);
            return m ;
        }

        /// <summary>
        /// Decode the answer to Read single log record (SRL).
        /// </summary>
        /// <param name="id"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static MsrItem decode_mrl_response(int id, string response)
        {
            Match m = match(response, @"^\s*(?<Status>\d)\s+(?<Measurement>.*)");
            if (m.Success)
            {
                string status = m.Groups["Status"].ToString();
                if (!status.Equals("0"))
                {
                    // Any status other than 0 returns null without looking at the measurement.
                    return null;
                }
                string measurement = m.Groups["Measurement"].ToString();
                return decodeMeasurement(id, measurement);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Decode answer to a iteration item of the Read multiple records (MRX)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="response"></param>
        /// <param name="recordPosition">Outputs the record position of the item. </param>
        /// <returns></returns>
        public static MsrItem decode_mrx_response(int id, string response, out int recordPosition)
        {
            recordPosition = -1;
            Match m = match(response, @"^\s*(?<Status>\d)\s+(?<Recordposition>\d+)\s+(?<Measurement>.*)");
            if (m.Success)
            {
                string status = m.Groups["Status"].ToString();
                if (!status.Equals("0"))
                {
                    return null;
                }

                // recordPosition is set only after the status is confirmed as 0, so it stays -1
                // whenever null is returned.
                recordPosition = int.Parse(m.Groups["Recordposition"].ToString());
                string measurement = m.Groups["Measurement"].ToString();
                return decodeMeasurement(id, measurement);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Will decode one multline MsrItem.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="measurement"></param>
        /// <returns></returns>
        public static MsrItem decodeMeasurement(int id, string measurement)
        {
            // The fields must appear in this order. The date is six fields of exactly two
            // characters each, passed to TimeConverter as one string. decode_mrm_response repeats
            // this layout in its Item pattern, so both must change together.
            string pattern = @"\s*(?<Label>\w+)"
                + @"\s+(?<LogTimeDate>.{2}\s+.{2}\s+.{2}\s+.{2}\s+.{2}\s+.{2})"
                + @"\s+(?<IMin>\d+)\s+(?<IMax>\d+)\s+(?<IMinLimit>\d+)\s+(?<Resistance>\d+)"
                + @"\s+(?<PFmode>\d+)\s+(?<PFlimit>\d+)\s+(?<PFunit>\d)\s+(?<MeasureTime>\d+)";

            Match m = match(measurement, pattern);
            if (m.Success)
            {
                string timestamp = m.Groups["LogTimeDate"].ToString();
                DateTime ds = TimeConverter.momTimeToDateTime(timestamp);

                string label = m.Groups["Label"].ToString();
                string newLabel = label;
                // Unanchored, so the first matching run anywhere in the label is reformatted:
                // "12a31" becomes "12A3-1". Labels that do not match are kept unchanged and in
                // their original case.
                string breakerPattern = @"(?<BreakerLabel>\d{1,2}[a-cA-C][1-9])(?<MeasureNo>[1-3])";
                Match m2 = match(newLabel, breakerPattern);
                if (m2.Success)
                {
                    newLabel = m2.Groups["BreakerLabel"].ToString()+"-"+m2.Groups["MeasureNo"].ToString();
                    newLabel = newLabel.ToUpper();
                }
                // The sort key is computed from the raw label, not from newLabel. The anchored
                // pattern in labelOrdinal has no dash, so the reformatted label would not match
                // it.
                int labelSortable = labelOrdinal(label);

                int pfMode = int.Parse(m.Groups["PFmode"].ToString());
                int pfLimit = int.Parse(m.Groups["PFlimit"].ToString());
                int pfUnit = int.Parse(m.Groups["PFunit"].ToString());
                // A limit only applies when pfMode is 1. With pfUnit 1 the limit is multiplied by
                // 1000 so it is in the same unit as resistance; for example, a limit of 5 becomes
                // 5000. Any other pfMode sets the limit to -1.
                if (pfMode == 1)
                {
                    if (pfUnit == 1)
                    {
                        pfLimit = pfLimit * 1000;
                    }
                }
                else
                {
                    pfLimit = -1;
                }



                int maxCurrent = int.Parse(m.Groups["IMax"].ToString());
                int minCurrent = int.Parse(m.Groups["IMin"].ToString());
                int minCurrentLimit = int.Parse(m.Groups["IMinLimit"].ToString());
                bool minCurrentPassed = false;
                // Reaching the limit exactly counts as passed.
                if (minCurrent >= minCurrentLimit)
                {
                    minCurrentPassed = true;
                }
                int resistance = int.Parse(m.Groups["Resistance"].ToString());
                int passFailedCode = 0;
                // passFailed is 1 when resistance is at or below the scaled limit, 0 when it is
                // above, and -1 when no limit applies. This must run after the scaling above.
                if (pfMode == 1)
                {
                    if (resistance <= pfLimit)
                    {
                        passFailedCode = 1;
                    }
                    else
                    {
                        passFailedCode = 0;
                    }
                }
                else
                {
                    passFailedCode = -1;
                }
                MsrItem mi = new MsrItem {
                    label = newLabel,
                    labelSortable = labelSortable,
                    maxCurrent = maxCurrent,
                    minCurrent = minCurrent,
                    minCurrentLimit = minCurrentLimit,
                    resistance = resistance,
                    pfMode = pfMode,
                    pfLimit = pfLimit,
                    pfUnit = pfUnit,
                    measureTime = int.Parse(m.Groups["MeasureTime"].ToString()),
                    record = id,
                    timestamp = ds,
                    minCurrentPassed = minCurrentPassed,
                    passFailed = passFailedCode
                };
                return mi;
            }
            else
            {
                // A measurement that does not fit the layout throws instead of returning null.
                // Callers of decode_mrl_response and decode_mrx_response therefore get null only
                // for a nonzero status or an unmatched prefix.
                throw new DecodingMeasurementMessageException(measurement);
            }
        }

        /// <summary>
        /// Decode measurement answer (MRS).
        /// </summary>
        /// <param name="response"></param>
        /// <param name="records"></param>
        /// <returns></returns>
        public static bool decode_mrs_response(string response, out int records)
        {
            string pattern = @"0\s+(?<Records>\d+)\s*$";
            Match m = match(response, pattern);
            if (m.Success)
            {
                records = int.Parse(m.Groups["Records"].ToString());
                return true;
            }
            records = -1;
            return false;
        }

        /// <summary>
        /// Decode MDX.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="recordPosition"></param>
        /// <returns>True if one or more records was deleted. False if there were not any log record with the given id.</returns>
        public static bool decode_mdx_response(string response, out int recordPosition)
        {
            // Every path that returns overwrites this value. Status 0 gives true with the record
            // position, status 7 gives false with -1, and any other answer throws.
            bool deletedOneMoreMeasurement = true;
            string pattern = @"0\s+(?<RecordPosition>\d+)\s*$";
            Match m = match(response, pattern);
            if (m.Success)
            {
                recordPosition = int.Parse(m.Groups["RecordPosition"].ToString());
                deletedOneMoreMeasurement = true;
            }
            else if (logRecordNotFound(response))
            {
                recordPosition = -1;
                deletedOneMoreMeasurement = false;
            }
            else
            {
                throw new DeleteDataException("response: "+response);
            }
            return deletedOneMoreMeasurement;

        }


        /// <summary>
        /// Decode measuremnets.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="response"></param>
        /// <param name="recordPosition">The record position of the last record decoded.</param>
        /// <param name="itemList">The list of decoded measurements.</param>
        /// <returns></returns>
        public static bool decode_mrm_response(int id, string response, out int recordPosition, out List<MsrItem> itemList)
        {
            bool inputDataEol = false;
            itemList = new List<MsrItem>();
            recordPosition = -1;

            Match m = match(response, @"^\s*(?<Status>\d)\s+(?<NumberOfRecords>\d+)\s+(?<MeasurementsBlock>.*)");
            if (m.Success)
            {
                int status = int.Parse(m.Groups["Status"].ToString());
                int numberOfRecords = int.Parse(m.Groups["NumberOfRecords"].ToString());
                string rest = m.Groups["MeasurementsBlock"].ToString();
                // The stated record count must match the block exactly. Running out of text throws
                // inside the loop, and text left over after the loop throws below.
                for (int i = 0; i < numberOfRecords; i++)
                {
                    if (String.IsNullOrWhiteSpace(rest))
                    {
                        throw new ReadDataException("Less data than expected, reponse: "+response){ Mom2CorruptMsg=true };
                    }
                    // Each pass takes one record number and its item off the front of rest and
                    // keeps the remainder for the next pass. The Item group must stay in step with
                    // the pattern in decodeMeasurement.
                    string pattern = @"\s*(?<Record>\d+)\s+(?<Item>\w+\s+.{2}\s+.{2}\s+.{2}\s+.{2}\s+.{2}\s+.{2}\s+\d+\s+\d+\s+\d+\s+\d+\s+\d+\s+\d+\s+\d\s+\d+)\s+(?<Rest>.*)";
                    Match m2 = match(rest,pattern);
                    if (m2.Success)
                    {
                        int generatedId = int.Parse(m2.Groups["Record"].ToString());
                        string item = m2.Groups["Item"].ToString();
                        string newRest = m2.Groups["Rest"].ToString();
                        rest = newRest;
                        MsrItem mi = decodeMeasurement(generatedId,item);
                        itemList.Add(mi);
                        // After the loop this holds the number of the last record read. It stays
                        // -1 when no records were read.
                        recordPosition = generatedId;
                    }
                    else
                    {
                        throw new ReadDataException("reponse: "+response){Mom2CorruptMsg=true};
                    }

                }
                if (!String.IsNullOrWhiteSpace(rest))
                {
                    throw new ReadDataException("More data than expected! rest: " + rest+", response: "+response){Mom2CorruptMsg=true};
                }
            }
            else if (logRecordNotFound(response))
            {
                inputDataEol = true;
            }
            else
            {
                throw new ReadDataException(response);
            }
            // True means the device answered status 7 (no such record), i.e. there is no more
            // data. False means the block was decoded.
            return inputDataEol;
        }

        /// <summary>
        /// Find the status code.
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public static int statusCode(string answer)
        {
            int statusCode = -1;
            // The status must be exactly one digit followed by whitespace or end of text, so "12
            // ..." yields -1 rather than 1. TryParse cannot fail on a single digit.
            Match m = match(answer, @"^\s*(?<Status>\d)(\s|\z)");
            if (m.Success)
            {
                int parsedCode;
                string parsee = m.Groups["Status"].ToString();
                bool status=Int32.TryParse(parsee, out parsedCode);
                if (status)
                {
                    statusCode = parsedCode;
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Status OK code.
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public static bool statusCodeOK(string answer)
        {
            if (MomMessages.statusCode(answer) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Status code for 'record not found'.
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public static bool logRecordNotFound(string answer)
        {
            Match m = match(answer, @"^\s*7(\s|\z)");
            if (m.Success)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// labelOrdinal is used to make the list of measurements sorted alphabetically on label.
        /// </summary>
        /// <param name="msrmntLabel"></param>
        /// <returns></returns>
        public static int labelOrdinal(string msrmntLabel)
        {
            int labelSortable = 0;
            int objectNumber;
            // A purely numeric label is its own sort key. TryParse also accepts a sign, so "-5"
            // yields -5. Values above 1999 give 0, which keeps numeric keys below the breaker
            // range that starts at 2111.
            bool hasBreakerValue = Int32.TryParse(msrmntLabel, out objectNumber);
            if (hasBreakerValue)
            {
                if (objectNumber > 1999)
                {
                    labelSortable = 0;
                }
                else
                {
                    labelSortable = objectNumber;
                }
            }
            else
            {
                // Anchored at both ends, so a label with extra characters gets no key and stays 0.
                // The one- or two-digit object number is further limited to 1..19 below.
                string pattern = @"^(?<ObjectID>\d{1,2})(?<Phase>[a-cA-C])(?<Interrupter>[1-9])(?<RecordingCellNo>[1-3])$";
                Match m = match(msrmntLabel, pattern);
                if (m.Success)
                {
                    int objectNoInt = int.Parse(m.Groups["ObjectID"].ToString());
                    string phase = m.Groups["Phase"].ToString();
                    int phaseInt;
                    if (phase.Equals("a") || phase.Equals("A"))
                    {
                        phaseInt = 1;
                    }
                    else if (phase.Equals("b") || phase.Equals("B"))
                    {
                        phaseInt = 2;
                    }
                    else if (phase.Equals("c") || phase.Equals("C"))
                    {
                        phaseInt = 3;
                    }
                    else
                    {
                        phaseInt = 0;
                    }
                    // Any label with letter other than a, b or c, or with object number 
                    // out of range will be shown last
                    if (phaseInt != 0 && (objectNoInt >= 1 && objectNoInt <= 19))
                    {
                        int interruter = int.Parse(m.Groups["Interrupter"].ToString());
                        int recCell = int.Parse(m.Groups["RecordingCellNo"].ToString());
                        // Worked example: label "12a31" gives 12*1000 + 1*100 + 3*10 + 1 + 1000 =
                        // 13131. The extra 1000 puts every breaker label at 2111 or above, so it
                        // sorts after plain numeric labels, which keep their value only up to
                        // 1999. The highest possible key is 19*1000 + 300 + 90 + 3 + 1000 = 20393.
                        labelSortable = objectNoInt * 1000 + phaseInt * 100 + interruter * 10 + recCell+1000;
                    }
                    else
                    {
                        labelSortable = 0;
                    }
                }
            }
            return labelSortable;
        }

        /// <summary>
        /// Decode the answer to measurement command CMR.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="resistance">Output resistance (Average of last two readings.)</param>
        /// <param name="rtype"></param>
        /// <returns></returns>
        public static bool decode_cmr_response(string response, out int resistance, out int rtype)
        {
            int maxi, mini, maxu, minu, sumr, iterations;
            // Only resistance and rtype are passed on; the other readings are discarded.
            return decode_xmr_response(response, out resistance, out rtype, out maxi, out mini, out maxu, out minu, out sumr, out iterations);
        }

        /// <summary>
        /// Decode answer. Resistance value (average of last two readings)
        /// and more details is retreived.
        /// 
        /// Reply: 0 ### ### MAXI MINI MAXU MINU SUMR ITERATIONS
        /// If returncode is zero(0) : The value of output variables will tell something. Zero value indicates that
        /// they are not valid
        /// 
        /// </summary>
        /// <param name="response"></param>
        /// <param name="resistance"></param>
        /// <returns></returns>
        public static bool decode_xmr_response(string response, out int resistance, out int rtype, out int maxi, out int mini, out int maxu, out int minu, out int sumr, out int iterations)
        {
            resistance = 0;
            rtype = -1;
            maxi = 0;
            mini = 0;
            maxu = 0;
            minu = 0;
            sumr = 0;
            iterations = 0;
            // The pattern ends with \z, so nothing but whitespace may follow Iterations. MaxU and
            // MinU may be negative; the other fields may not. On failure the outputs keep the
            // defaults set above: rtype -1 and zeros elsewhere.
            string pattern = @"0\s+(?<Resistance>\d+)\s+(?<RType>\d+)\s+(?<MaxI>\d+)\s+(?<MinI>\d+)\s+(?<MaxU>-?\d+)\s+(?<MinU>-?\d+)\s+(?<SumR>\d+)\s+(?<Iterations>\d+)\s*\z";
            Match m = match(response, pattern);
            if (m.Success)
            {
                resistance = int.Parse(m.Groups["Resistance"].ToString());
                rtype = int.Parse(m.Groups["RType"].ToString());
                maxi = int.Parse(m.Groups["MaxI"].ToString());
                mini = int.Parse(m.Groups["MinI"].ToString());
                maxu = int.Parse(m.Groups["MaxU"].ToString());
                minu = int.Parse(m.Groups["MinU"].ToString());
                sumr = int.Parse(m.Groups["SumR"].ToString());
                iterations = int.Parse(m.Groups["Iterations"].ToString());
                return true;
            }
            return false;
        }
    }
}
