/*
 * Holds a set of application option values in one shared instance, Options.options, that other
 * code reads and writes. Each property wraps a private field and raises PropertyChanged with its
 * own name on every assignment, so data-bound views refresh after a setter runs. Values start at
 * the language defaults (false, 0, 0m or null) until something assigns them. Nothing here loads,
 * saves or validates them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Globals
{
    /// <summary>
    /// INotifyPropertyChanged is the interface binding engines listen to; subscribers attach to
    /// PropertyChanged on the instance they bind to.
    /// </summary>
    public class Options : INotifyPropertyChanged
    {
        /// <summary>
        /// The shared instance. It is a public field that is not readonly, so assigning a new
        /// Options leaves existing handlers attached to the old object. The constructor is public
        /// as well, so other instances can exist, and they share no values with this one.
        /// </summary>
        public static Options options = new Options();

        private bool msBsm;
        public bool MsBsm
        {
            get { return msBsm; }
            // The event is raised even when the new value equals the old one, so assigning the
            // same value still calls every listener; every setter in the class behaves this way.
            set { msBsm = value; OnPropertyChanged("MsBsm"); }
        }

        private bool msSms;
        public bool MsSms
        {
            get { return msSms; }
            set { msSms = value; OnPropertyChanged("MsSms"); }
        }

        private bool msSsb;
        public bool MsSsb
        {
            get { return msSsb; }
            set { msSsb = value; OnPropertyChanged("MsSsb"); }
        }

        private bool msCs;
        public bool MsCs
        {
            get { return msCs; }
            set { msCs = value; OnPropertyChanged("MsCs"); }
        }

        private bool msSps;
        public bool MsSps
        {
            get { return msSps; }
            set { msSps = value; OnPropertyChanged("MsSps"); }
        }

        /// <summary>
        /// Held as decimal, so a value such as 0.05 is stored exactly in base ten instead of as a
        /// binary approximation.
        /// </summary>
        private decimal taxPs;
        public decimal TaxPs
        {
            get { return taxPs; }
            set { taxPs = value; OnPropertyChanged("TaxPs"); }
        }

        /// <summary>
        /// String options are stored as given, with no null or content check in the setter.
        /// </summary>
        private string dcDecFormat;
        public string DcDecFormat
        {
            get { return dcDecFormat; }
            set { dcDecFormat = value; OnPropertyChanged("DcDecFormat"); }
        }

        private string dcPercentDecFormat;
        public string DcPercentDecFormat
        {
            get { return dcPercentDecFormat; }
            set { dcPercentDecFormat = value; OnPropertyChanged("DcPercentDecFormat"); }
        }

        /// <summary>
        /// SDECP is independent of the string options around it: changing it updates none of them,
        /// and setting them doesn't change it.
        /// </summary>
        private int sdecp;
        public int SDECP
        {
            get { return sdecp; }
            set { sdecp = value; OnPropertyChanged("SDECP"); }
        }

        /// <summary>
        /// QtDecFormat, SpDecFormat and TxDecFormat are separate fields with separate change
        /// events; setting one leaves the others untouched.
        /// </summary>
        private string qtDecFormat;
        public string QtDecFormat
        {
            get { return qtDecFormat; }
            set { qtDecFormat = value; OnPropertyChanged("QtDecFormat"); }
        }

        private string spDecFormat;
        public string SpDecFormat
        {
            get { return spDecFormat; }
            set { spDecFormat = value; OnPropertyChanged("SpDecFormat"); }
        }

        private string txDecFormat;
        public string TxDecFormat
        {
            get { return txDecFormat; }
            set { txDecFormat = value; OnPropertyChanged("TxDecFormat"); }
        }
        private string clsOt;
        public string ClsOt
        {
            get { return clsOt; }
            set { clsOt = value; OnPropertyChanged("ClsOt"); }
        }

        /// <summary>
        /// The backing field is siiMA while the property and the event name are SiiMa. The string
        /// passed to OnPropertyChanged must match the property name, not the field, for bindings to
        /// react.
        /// </summary>
        private bool siiMA;
        public bool SiiMa
        {
            get { return siiMA; }
            set { siiMA = value; OnPropertyChanged("SiiMa"); }
        }

        private bool atSdc;
        public bool AtSdc
        {
            get { return atSdc; }
            set { atSdc = value; OnPropertyChanged("AtSdc"); }
        }

        private bool sqfSI;
        public bool SqfSI
        {
            get { return sqfSI; }
            set { sqfSI = value; OnPropertyChanged("SqfSI"); }
        }

        private string valnotecHM;
        public string ValnotecHM
        {
            get { return valnotecHM; }
            set { valnotecHM = value; OnPropertyChanged("ValnotecHM"); }
        }

        /// <summary>
        /// From here on the backing fields are the property name with a leading underscore, and
        /// each event name is still the bare property name.
        /// </summary>
        private bool _ATSFM;
        public bool ATSFM
        {
            get { return _ATSFM; }
            set { _ATSFM = value; OnPropertyChanged("ATSFM"); }
        }

        private bool _IIUBC;
        public bool IIUBC
        {
            get { return _IIUBC; }
            set { _IIUBC = value; OnPropertyChanged("IIUBC"); }
        }

        private bool _IIUBR;
        public bool IIUBR
        {
            get { return _IIUBR; }
            set { _IIUBR = value; OnPropertyChanged("IIUBR"); }
        }

        private bool _IIUCO;
        public bool IIUCO
        {
            get { return _IIUCO; }
            set { _IIUCO = value; OnPropertyChanged("IIUCO"); }
        }

        private bool _IIUSZ;
        public bool IIUSZ
        {
            get { return _IIUSZ; }
            set { _IIUSZ = value; OnPropertyChanged("IIUSZ"); }
        }

        private bool _ATIMD;
        public bool ATIMD
        {
            get { return _ATIMD; }
            set { _ATIMD = value; OnPropertyChanged("ATIMD"); }
        }

        private bool _ISMCM;
        public bool ISMCM
        {
            get { return _ISMCM; }
            set { _ISMCM = value; OnPropertyChanged("ISMCM"); }
        }

        private bool _ATSOS;
        public bool ATSOS
        {
            get { return _ATSOS; }
            set { _ATSOS = value; OnPropertyChanged("ATSOS"); }
        }

        private bool _SPTIN;
        public bool SPTIN
        {
            get { return _SPTIN; }
            set { _SPTIN = value; OnPropertyChanged("SPTIN"); }
        }

        /// <summary>
        /// A string option among the bools; it starts as null, not an empty string.
        /// </summary>
        private string _SBOIS;
        public string SBOIS
        {
            get { return _SBOIS; }
            set { _SBOIS = value; OnPropertyChanged("SBOIS"); }
        }

        private bool _SQEFM;
        public bool SQEFM
        {
            get { return _SQEFM; }
            set { _SQEFM = value; OnPropertyChanged("SQEFM"); }
        }

        /// <summary>
        /// String-valued like SBOIS, with a null default until assigned.
        /// </summary>
        private string _RCURR;
        public string RCURR
        {
            get { return _RCURR; }
            set { _RCURR = value; OnPropertyChanged("RCURR"); }
        }

        private bool _UPQSV;
        public bool UPQSV
        {
            get { return _UPQSV; }
            set { _UPQSV = value; OnPropertyChanged("UPQSV"); }
        }

        private bool _SRCSD;
        public bool SRCSD
        {
            get { return _SRCSD; }
            set { _SRCSD = value; OnPropertyChanged("SRCSD"); }
        }

        private bool _UPQPV;
        public bool UPQPV
        {
            get { return _UPQPV; }
            set { _UPQPV = value; OnPropertyChanged("UPQPV"); }
        }

        private bool _UDPPV;
        public bool UDPPV
        {
            get { return _UDPPV; }
            set { _UDPPV = value; OnPropertyChanged("UDPPV"); }
        }

        private bool _UCDIP;
        public bool UCDIP
        {
            get { return _UCDIP; }
            set { _UCDIP = value; OnPropertyChanged("UCDIP"); }
        }

        private bool _DRSAP;
        public bool DRSAP
        {
            get { return _DRSAP; }
            set { _DRSAP = value; OnPropertyChanged("DRSAP"); }
        }

        private bool _SRCPD;
        public bool SRCPD
        {
            get { return _SRCPD; }
            set { _SRCPD = value; OnPropertyChanged("SRCPD"); }
        }

        private bool _LCBAK;
        public bool LCBAK
        {
            get { return _LCBAK; }
            set { _LCBAK = value; OnPropertyChanged("LCBAK"); }
        }

        private bool _LCCDY;
        public bool LCCDY
        {
            get { return _LCCDY; }
            set { _LCCDY = value; OnPropertyChanged("LCCDY"); }
        }

        private bool _LCCLE;
        public bool LCCLE
        {
            get { return _LCCLE; }
            set { _LCCLE = value; OnPropertyChanged("LCCLE"); }
        }

        private bool _LCCOT;
        public bool LCCOT
        {
            get { return _LCCOT; }
            set { _LCCOT = value; OnPropertyChanged("LCCOT"); }
        }

        private bool _LCFR1;
        public bool LCFR1
        {
            get { return _LCFR1; }
            set { _LCFR1 = value; OnPropertyChanged("LCFR1"); }
        }

        private bool _LCFR2;
        public bool LCFR2
        {
            get { return _LCFR2; }
            set { _LCFR2 = value; OnPropertyChanged("LCFR2"); }
        }

        private bool _LCINT;
        public bool LCINT
        {
            get { return _LCINT; }
            set { _LCINT = value; OnPropertyChanged("LCINT"); }
        }

        private bool _LCLAB;
        public bool LCLAB
        {
            get { return _LCLAB; }
            set { _LCLAB = value; OnPropertyChanged("LCLAB"); }
        }

        private bool _LCLIC;
        public bool LCLIC
        {
            get { return _LCLIC; }
            set { _LCLIC = value; OnPropertyChanged("LCLIC"); }
        }

        private bool _LCLOA;
        public bool LCLOA
        {
            get { return _LCLOA; }
            set { _LCLOA = value; OnPropertyChanged("LCLOA"); }
        }

        private bool _LCOTC;
        public bool LCOTC
        {
            get { return _LCOTC; }
            set { _LCOTC = value; OnPropertyChanged("LCOTC"); }
        }

        private bool _SLPLC;
        public bool SLPLC
        {
            get { return _SLPLC; }
            set { _SLPLC = value; OnPropertyChanged("SLPLC"); }
        }

        private bool _ATTOS;
        public bool ATTOS
        {
            get { return _ATTOS; }
            set { _ATTOS = value; OnPropertyChanged("ATTOS"); }
        }

        private bool _ATPOS;
        public bool ATPOS
        {
            get { return _ATPOS; }
            set { _ATPOS = value; OnPropertyChanged("ATPOS"); }
        }

        /// <summary>
        /// Handlers run synchronously on whichever thread calls a setter, and finish before that
        /// setter returns.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter passes its name explicitly, so the CallerMemberName default is not relied
        /// on here. A call with no argument from inside a property would receive that property's
        /// name through CallerMemberName.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The delegate is read once into a local, so an unsubscribe on another thread between
            // the null check and the call can't make it null. The ?. operator skips the call when
            // nobody is subscribed.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
