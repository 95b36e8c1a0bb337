/*
 * Collects compliance records, each tagged with a message type (violation, warning or information)
 * and a violation code, and answers queries over them. Records are appended through the Add
 * methods and read back through FilterComplianceRecords, which the derived lists and flags call.
 * Each query therefore rebuilds its list from the current records instead of caching it. Summary
 * combines the three counts with a verdict chosen from whether violations or warnings exist.
 */
using System.Collections.Generic;

namespace TELSAZO.Pack.Extensions
{

    public class StandardsComplianceResult
    {
        /// <summary>
        /// Backing list for Records. The setter swaps it out, and later Add calls append to
        /// whichever list is current.
        /// </summary>
        List<StandardsComplianceRecord> records = new List<StandardsComplianceRecord>();
        public List<StandardsComplianceRecord> Records { get { return records; } set { records = value; } }


        public bool HasViolations { get { return Violations.Count > 0; } }
        public bool HasWarnings { get { return Warnings.Count > 0; } }
        /// <summary>
        /// Counts only violation-type records with the BadObjects code, so a BadObjects warning
        /// does not set this flag. The two flags below match their code at any message type.
        /// </summary>
        public bool HasBadObjectViolation { get { return FilterComplianceRecords(ComplianceViolationCode.BadObjects, ComplianceMessageType.Violation).Count > 0; } }
        public bool HasLayerPlotTransparencyViolation { get { return FilterComplianceRecords(ComplianceViolationCode.LayerPlotTransparency, null).Count > 0; } }
        public bool HasGeometryNotFlatViolation { get { return FilterComplianceRecords(ComplianceViolationCode.GeometryNotFlat, null).Count > 0; } }
        public void AddWarning(ComplianceViolationCode compliance_violation_code, string message)
        {
            records.Add(new StandardsComplianceRecord { ComplianceMessageType = ComplianceMessageType.Warning, ComplianceViolationCode = compliance_violation_code, Message = message });
        }
        public void AddViolation(ComplianceViolationCode compliance_violation_code, string message)
        {
            records.Add(new StandardsComplianceRecord { ComplianceMessageType = ComplianceMessageType.Violation, ComplianceViolationCode = compliance_violation_code, Message = message });
        }
        public void AddInformation(ComplianceViolationCode compliance_violation_code, string message)
        {
            records.Add(new StandardsComplianceRecord { ComplianceMessageType = ComplianceMessageType.Information, ComplianceViolationCode = compliance_violation_code, Message = message });
        }

        public List<StandardsComplianceRecord> Violations { get { return FilterComplianceRecords(null, ComplianceMessageType.Violation); } }
        public List<StandardsComplianceRecord> Warnings { get { return FilterComplianceRecords(null, ComplianceMessageType.Warning); } }
        public List<StandardsComplianceRecord> Information { get { return FilterComplianceRecords(null, ComplianceMessageType.Information); } }
        /// <summary>
        /// A null argument drops that criterion. For example, (LayerPlotTransparency, null) returns
        /// every record with that code, (null, Warning) returns every warning, and giving both
        /// requires both to match. Results keep the order of records.
        /// </summary>
        public List<StandardsComplianceRecord> FilterComplianceRecords(ComplianceViolationCode? compliance_violation_code, ComplianceMessageType? compliance_message_type)
        {
            List<StandardsComplianceRecord> filtered_compliance_records = new List<StandardsComplianceRecord>();

            foreach (StandardsComplianceRecord record in records)
            {
                if (record.ComplianceViolationCode == compliance_violation_code && record.ComplianceMessageType == compliance_message_type)
                    filtered_compliance_records.Add(record);
                else if (record.ComplianceViolationCode == compliance_violation_code && compliance_message_type == null)
                    filtered_compliance_records.Add(record);
                else if (compliance_violation_code == null && record.ComplianceMessageType == compliance_message_type)
                    filtered_compliance_records.Add(record);
            }
            return filtered_compliance_records;
        }

        public string Summary
        {
            get
            {
                int violations = Violations.Count;
                int warnings = Warnings.Count;
                int information = Information.Count;

                // Violations take precedence over warnings. For example, 0 violations and 2
                // warnings gives the warning sentence, and the congratulation appears only when
                // there are neither. Information rows never affect the verdict.
                string conformance = HasViolations ? "The model does not conform." :
                    (HasWarnings ? "The model is vaid but has some warnings to address." :
                    "Congratulations the model is spot on!");

                // The counts line ends with two newlines, so the verdict follows after a blank
                // line.
                string message = $"The model has {violations} Violations, {warnings} Warnings and {information} Information rows. \n\n";
                message += $"{conformance}";


                return message;

            }
        }




    }
}
