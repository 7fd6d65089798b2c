/*
 * Reads or writes one PLC operand over Ethernet, opening a new connection on each button click.
 * Each click handler checks the IP and address text, calls Connect to fill the static channel, PLC
 * and one-slot request array, runs PerformRead or PerformWrite through that array, then calls
 * Disconnect. Int32 values are scaled by ten in both directions, except at address 70, so the
 * number typed for a write matches the number a read displays. Failures come back as returned text
 * or message boxes rather than as exceptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Unitronics.ComDriver;
using Unitronics.ComDriver.Messages;
using System.Windows.Forms;
using Unitronics.ComDriver.Messages.DataRequest;

namespace MDrw
{
   /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Private Segment
        static Ethernet _ether;
        static PLC _plc;
        /// <summary>
        /// Holds a single slot and is created by Connect, so it must run before a read or write;
        /// otherwise indexing the array throws, and the read or write returns its error text.
        /// </summary>
        static ReadWriteRequest[] _readWriteRequests;
        #endregion

        public MainWindow()
        {
            InitializeComponent();
            // Only Int32 and Bool are offered, and the click handlers cast the selected item
            // straight back to OperandTypes.
            cmbRegistrType.Items.Clear();
            cmbRegistrType.Items.Add(OperandTypes.Int32);
            cmbRegistrType.Items.Add(OperandTypes.Bool);
            cmbRegistrType.SelectedIndex = 0;
        }

        #region Connect Disconnect
        /// <summary>
        /// Returns 0 on success and 1 after showing an error box; the callers test only for 1.
        /// </summary>
        public static int Connect(string IPAdressSystem)
        {

            try
            {
               
                //get plc parameters
                _ether = new Ethernet(IPAdressSystem, 20256, EthProtocol.TCP, 3, 3000);

                //connect to plc
                _plc = PLCFactory.GetPLC(_ether, 0);

                _readWriteRequests = new ReadWriteRequest[1];

                return 0;
            }

            catch (Exception c)
            {
                System.Windows.Forms.MessageBox.Show("Error connecting to machine " + c.Message);
                return 1;

            }
        }

        public static string PerformRead(UInt16 address, OperandTypes datatype)
        {
            string returnMessage = null;
            try
            {
                ReadOperands req0 = new ReadOperands
                {

                    NumberOfOperands = 1,

                    OperandType = datatype,
                    StartAddress = address

                };
                _readWriteRequests[0] = req0;
                _plc = PLCFactory.GetPLC(_ether, 0);
                _plc.ReadWrite(ref _readWriteRequests);
                object[] values;
                values = _readWriteRequests[0].ResponseValues as object[];
                // For example, a raw 1234 at address 5 is shown as "123.4", while the same value
                // at address 70 is shown as "1234".
                if ((datatype == OperandTypes.Int32) && (address != 70))
                {
                    returnMessage = (Convert.ToDouble(values[0]) / 10.0).ToString();
                }
                else returnMessage = values[0].ToString();
                return returnMessage;
            }
            catch (Exception e1)
            {
                // On failure the exception message is returned, so it lands in the read text box
                // in place of a value.
                if (returnMessage != null)
                {
                    return returnMessage;
                }
                else return e1.Message;
                
            }
        }

        public static string PerformWrite(UInt16 address, OperandTypes datatype, object[] values)
        {
            try
            {

                WriteOperands req = new WriteOperands
                {
                    OperandType = datatype,
                    NumberOfOperands = 1,
                    StartAddress = address
                };
                // Bool values are passed through unchanged and are not scaled.
                if (datatype == OperandTypes.Bool)
                    req.Values = values;

                else
                {
                    // The number is typed as the read path shows it, so it is multiplied by ten,
                    // except at address 70, which is shown raw. The text is converted to a double
                    // first, so input that is not numeric throws and ends in the catch below.
                    values[0] = Convert.ToDouble(values[0]) * ((address != 70) ? 10.0 : 1.0);
                    // For example, "12.5" typed for address 3 is written as 125.
                    req.Values = values;
                }

                _readWriteRequests[0] = req;
                if (_plc != null)
                {
                    _plc.ReadWrite(ref _readWriteRequests);

                }
                else
                {
                    return "PLC Is null";
                }
                // An empty string means success; btnSetValue_Click shows a message only when the
                // result is not empty.
                return "";
            }
            catch
            {
                return "Error writing MI";
            }
        }

        public static void Disconnect()
        {
            try
            {

                // The PLC is disconnected before its channel. If either call throws, the fields
                // are not cleared and the error is swallowed.
                _plc.Disconnect();

                _ether.Disconnect();

                _ether = null;

                _plc = null;

                return;

            }

            catch
            {
                return;
            }

        }
        #endregion

        private void btnGetValue_Click(object sender, RoutedEventArgs e)
        {
            UInt16 address;
            // TryParse limits the address to 0–65535; an empty IP or a bad number shows the prompt
            // and no connection is attempted.
            if ((txtIP.Text == string.Empty) || !UInt16.TryParse(txtRegistrNumber.Text, out address))
                System.Windows.MessageBox.Show("Please set IP & indicator number!!");
            else
            {
                // Connect has already shown its own error box on failure, so nothing else happens
                // here.
                if (Connect(txtIP.Text) != 1)
                {
                    txtGet.Text = PerformRead(address, (OperandTypes)cmbRegistrType.SelectedItem);
                    Disconnect();
                }
            }
        }

        private void btnSetValue_Click(object sender, RoutedEventArgs e)
        {
            UInt16 address;
            if ((txtIP.Text == string.Empty) || !UInt16.TryParse(txtRegistrNumber.Text, out address) || (txtSet.Text == string.Empty))
                System.Windows.MessageBox.Show("Please set IP, value & indicator number!!");
            else
            {
                if (Connect(txtIP.Text) != 1)
                {
                    // The raw text goes in as a one-element array, and PerformWrite converts and
                    // scales it.
                    string writeResult = PerformWrite(address, (OperandTypes)cmbRegistrType.SelectedItem, new object[] { txtSet.Text });
                    Disconnect();
                    if (writeResult != string.Empty)
                        System.Windows.MessageBox.Show(writeResult);
                }
            }
        }
    }
}
