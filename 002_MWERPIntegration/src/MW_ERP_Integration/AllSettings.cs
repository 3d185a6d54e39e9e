/*
 * Holds one instance of each of four settings groups, each created on its first property read and
 * reused after that. Every caller sharing the same AllSettings therefore reads and changes the
 * same objects.
 */
namespace MW_ERP_Integration {
    internal class AllSettings {
        private ItemMasterSettings _iMSettings = null;
        private BomSettings _bSettings = null;
        private DBWarmSettings _dbwarmSettings = null;
        private VisualCueSettings _vcSettings = null;

        /// <summary>
        /// Example: the first IMSettings read finds the field null and builds a new
        /// ItemMasterSettings, and every later read returns that same instance.
        /// </summary>
        internal ItemMasterSettings IMSettings {
            get {
                if (_iMSettings == null) {
                    _iMSettings = new ItemMasterSettings();
                }

                return _iMSettings;
            }
        }

        internal BomSettings BomOptions {
            get {
                if (_bSettings == null) {
                    _bSettings = new BomSettings();
                }

                return _bSettings;
            }
        }

        internal DBWarmSettings DBWSettings {
            get {
                if (_dbwarmSettings == null) {
                    _dbwarmSettings = new DBWarmSettings();
                }

                return _dbwarmSettings;
            }
        }

        internal VisualCueSettings VisualCues {
            get {
                if (_vcSettings == null) {
                    _vcSettings = new VisualCueSettings();
                }

                return _vcSettings;
            }
        }
    }
}
