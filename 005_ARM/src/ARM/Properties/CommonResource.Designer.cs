namespace ARM.Properties {
    public partial class CommonResource {
        
        public static string txtTypeCalcGr {
            get {
                return ResourceManager.GetString("txtTypeCalcGr", resourceCulture);
            }
        }
        
        public static string txtTypeCalcPar {
            get {
                return ResourceManager.GetString("txtTypeCalcPar", resourceCulture);
            }
        }
        
        public static string txtTypeDisbal {
            get {
                return ResourceManager.GetString("txtTypeDisbal", resourceCulture);
            }
        }
        
        public static string txtUncheckBillSend {
            get {
                return ResourceManager.GetString("txtUncheckBillSend", resourceCulture);
            }
        }
        
        public static string txtUseMetaSymbol {
            get {
                return ResourceManager.GetString("txtUseMetaSymbol", resourceCulture);
            }
        }
        
        public static string txtVal {
            get {
                return ResourceManager.GetString("txtVal", resourceCulture);
            }
        }
        
        public static string txtVocabTypeDev {
            get {
                return ResourceManager.GetString("txtVocabTypeDev", resourceCulture);
            }
        }
        
        public static string txtVocBillType {
            get {
                return ResourceManager.GetString("txtVocBillType", resourceCulture);
            }
        }
        
        public static string txtVol1 {
            get {
                return ResourceManager.GetString("txtVol1", resourceCulture);
            }
        }
        
        public static string txtVol2 {
            get {
                return ResourceManager.GetString("txtVol2", resourceCulture);
            }
        }
        
        public static string txtVolCons {
            get {
                return ResourceManager.GetString("txtVolCons", resourceCulture);
            }
        }
        
        public static string txtVolPay {
            get {
                return ResourceManager.GetString("txtVolPay", resourceCulture);
            }
        }
        
        public static string txtVolumeCur {
            get {
                return ResourceManager.GetString("txtVolumeCur", resourceCulture);
            }
        }
        
        public static string txtVolumeCur2 {
            get {
                return ResourceManager.GetString("txtVolumeCur2", resourceCulture);
            }
        }
        
        public static string txtWeb {
            get {
                return ResourceManager.GetString("txtWeb", resourceCulture);
            }
        }
        
        public static string txtWithLoss {
            get {
                return ResourceManager.GetString("txtWithLoss", resourceCulture);
            }
        }
        
        public static string txtWrong30900Tag {
            get {
                return ResourceManager.GetString("txtWrong30900Tag", resourceCulture);
            }
        }
        
        public static string txtWrong30900TagAttributVal {
            get {
                return ResourceManager.GetString("txtWrong30900TagAttributVal", resourceCulture);
            }
        }
        
        public static string txtWrongCorrect {
            get {
                return ResourceManager.GetString("txtWrongCorrect", resourceCulture);
            }
        }
        
        public static string ulMaketManualDataEdit {
            get {
                return ResourceManager.GetString("ulMaketManualDataEdit", resourceCulture);
            }
        }
        
        public static string UseFilterTree {
            get {
                return ResourceManager.GetString("UseFilterTree", resourceCulture);
            }
        }
        
        public static string UseImportByOriginalNum {
            get {
                return ResourceManager.GetString("UseImportByOriginalNum", resourceCulture);
            }
        }
        
        public static string UseOldTreeFinder {
            get {
                return ResourceManager.GetString("UseOldTreeFinder", resourceCulture);
            }
        }
        
        public static string useRemoteRequest {
            get {
                return ResourceManager.GetString("useRemoteRequest", resourceCulture);
            }
        }
        
        public static string UseSpeedTree {
            get {
                return ResourceManager.GetString("UseSpeedTree", resourceCulture);
            }
        }
        
        public static string useTrayAnimation {
            get {
                return ResourceManager.GetString("useTrayAnimation", resourceCulture);
            }
        }
        
        public static string vocOSR {
            get {
                return ResourceManager.GetString("vocOSR", resourceCulture);
            }
        }
        
        public static string vocPollTimeLimit {
            get {
                return ResourceManager.GetString("vocPollTimeLimit", resourceCulture);
            }
        }
        
        public static string vocPPKO {
            get {
                return ResourceManager.GetString("vocPPKO", resourceCulture);
            }
        }
        
        public static string wEcKeyInfo {
            get {
                return ResourceManager.GetString("wEcKeyInfo", resourceCulture);
            }
        }
        
        public static string wEditEcp {
            get {
                return ResourceManager.GetString("wEditEcp", resourceCulture);
            }
        }
        
        public static string wEditMeterType {
            get {
                return ResourceManager.GetString("wEditMeterType", resourceCulture);
            }
        }
        
        public static string wEnterEcp {
            get {
                return ResourceManager.GetString("wEnterEcp", resourceCulture);
            }
        }
        
        public static string wEnterKeyPath {
            get {
                return ResourceManager.GetString("wEnterKeyPath", resourceCulture);
            }
        }
        
        public static string wFilterEditF {
            get {
                return ResourceManager.GetString("wFilterEditF", resourceCulture);
            }
        }
        
        public static string wGroupAndAccess {
            get {
                return ResourceManager.GetString("wGroupAndAccess", resourceCulture);
            }
        }
        
        public static string wGroupAndUser {
            get {
                return ResourceManager.GetString("wGroupAndUser", resourceCulture);
            }
        }
        
        public static string wKey {
            get {
                return ResourceManager.GetString("wKey", resourceCulture);
            }
        }
        
        public static string wKeyIsTemp30 {
            get {
                return ResourceManager.GetString("wKeyIsTemp30", resourceCulture);
            }
        }
        
        public static string wKeyModeOnly {
            get {
                return ResourceManager.GetString("wKeyModeOnly", resourceCulture);
            }
        }
        
        public static string wNewEcp {
            get {
                return ResourceManager.GetString("wNewEcp", resourceCulture);
            }
        }
        
        public static string wNewMeterType {
            get {
                return ResourceManager.GetString("wNewMeterType", resourceCulture);
            }
        }
        
        public static string wPathNotFound {
            get {
                return ResourceManager.GetString("wPathNotFound", resourceCulture);
            }
        }
        
        public static string wPwdCh {
            get {
                return ResourceManager.GetString("wPwdCh", resourceCulture);
            }
        }
        
        public static string wPwdWasCh {
            get {
                return ResourceManager.GetString("wPwdWasCh", resourceCulture);
            }
        }
        
        public static string wQLang {
            get {
                return ResourceManager.GetString("wQLang", resourceCulture);
            }
        }
        
        public static string wQLangAll {
            get {
                return ResourceManager.GetString("wQLangAll", resourceCulture);
            }
        }
        
        public static string wReadonlyObject {
            get {
                return ResourceManager.GetString("wReadonlyObject", resourceCulture);
            }
        }
        
        public static string writeStateInterval {
            get {
                return ResourceManager.GetString("writeStateInterval", resourceCulture);
            }
        }
        
        public static string wSelSertPath {
            get {
                return ResourceManager.GetString("wSelSertPath", resourceCulture);
            }
        }
        
        public static string wSetLang {
            get {
                return ResourceManager.GetString("wSetLang", resourceCulture);
            }
        }
        
        public static string wSetLangAll {
            get {
                return ResourceManager.GetString("wSetLangAll", resourceCulture);
            }
        }
        
        public static string wSignSettings {
            get {
                return ResourceManager.GetString("wSignSettings", resourceCulture);
            }
        }
        
        public static string wTempKeyIsLeft {
            get {
                return ResourceManager.GetString("wTempKeyIsLeft", resourceCulture);
            }
        }
        
        public static string ZoneCheck {
            get {
                return ResourceManager.GetString("ZoneCheck", resourceCulture);
            }
        }
    }
}
