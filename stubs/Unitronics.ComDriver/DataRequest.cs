// Small working replacement of the outside driver's read and write requests (see ComDriver.cs).
// A request goes to the PLC stand-in as one line: "R|W type address count [values...]".
using System;
using System.Globalization;
using System.Linq;

namespace Unitronics.ComDriver.Messages.DataRequest
{
    public abstract class ReadWriteRequest
    {
        public OperandTypes OperandType { get; set; }

        public ushort StartAddress { get; set; }

        public ushort NumberOfOperands { get; set; }

        /// <summary>
        /// The values the PLC answered with, as object[]; set by reads.
        /// </summary>
        public object ResponseValues { get; set; }

        internal string ToLine()
        {
            return string.Join(" ", new[] { Code, OperandType.ToString(), StartAddress.ToString(), NumberOfOperands.ToString() }.Concat(Arguments()));
        }

        internal abstract string Code { get; }

        internal virtual string[] Arguments()
        {
            return new string[0];
        }

        /// <summary>
        /// Takes the PLC's "OK ..." answer, split at spaces.
        /// </summary>
        internal virtual void Accept(string[] answer)
        {
        }
    }

    public class ReadOperands : ReadWriteRequest
    {
        internal override string Code
        {
            get { return "R"; }
        }

        internal override void Accept(string[] answer)
        {
            ResponseValues = answer.Skip(1).Select(value => PLC.ToOperand(OperandType, value)).ToArray();
        }
    }

    public class WriteOperands : ReadWriteRequest
    {
        public object[] Values { get; set; }

        internal override string Code
        {
            get { return "W"; }
        }

        internal override string[] Arguments()
        {
            return Values.Select(value => Convert.ToString(PLC.ToOperand(OperandType, value), CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
