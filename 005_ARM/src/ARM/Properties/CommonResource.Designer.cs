namespace ARM.Properties {
    public partial class CommonResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ARM.Properties.CommonResource", typeof(CommonResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AddConfTreeNode {
            get {
                return ResourceManager.GetString("AddConfTreeNode", resourceCulture);
            }
        }
        
        public static string arm_cChannel {
            get {
                return ResourceManager.GetString("arm_cChannel", resourceCulture);
            }
        }
        
        public static string btAddNewElenSch {
            get {
                return ResourceManager.GetString("btAddNewElenSch", resourceCulture);
            }
        }
        
        public static string btAnalysisColors {
            get {
                return ResourceManager.GetString("btAnalysisColors", resourceCulture);
            }
        }
        
        public static string btAnalysisColorsExt {
            get {
                return ResourceManager.GetString("btAnalysisColorsExt", resourceCulture);
            }
        }
        
        public static string btAnalysisOptions {
            get {
                return ResourceManager.GetString("btAnalysisOptions", resourceCulture);
            }
        }
        
        public static string btApply {
            get {
                return ResourceManager.GetString("btApply", resourceCulture);
            }
        }
        
        public static string btApply2 {
            get {
                return ResourceManager.GetString("btApply2", resourceCulture);
            }
        }
        
        public static string btAutoRefresh {
            get {
                return ResourceManager.GetString("btAutoRefresh", resourceCulture);
            }
        }
        
        public static string btCancel {
            get {
                return ResourceManager.GetString("btCancel", resourceCulture);
            }
        }
        
        public static string btCancel2 {
            get {
                return ResourceManager.GetString("btCancel2", resourceCulture);
            }
        }
        
        public static string btChoose {
            get {
                return ResourceManager.GetString("btChoose", resourceCulture);
            }
        }
        
        public static string btChooseDateSet {
            get {
                return ResourceManager.GetString("btChooseDateSet", resourceCulture);
            }
        }
        
        public static string btChooseNewImg {
            get {
                return ResourceManager.GetString("btChooseNewImg", resourceCulture);
            }
        }
        
        public static string btCleanCache {
            get {
                return ResourceManager.GetString("btCleanCache", resourceCulture);
            }
        }
        
        public static string btCopyAdr {
            get {
                return ResourceManager.GetString("btCopyAdr", resourceCulture);
            }
        }
        
        public static string btDelAll {
            get {
                return ResourceManager.GetString("btDelAll", resourceCulture);
            }
        }
        
        public static string btDelDataMeter {
            get {
                return ResourceManager.GetString("btDelDataMeter", resourceCulture);
            }
        }
        
        public static string btDelete {
            get {
                return ResourceManager.GetString("btDelete", resourceCulture);
            }
        }
        
        public static string btDisconnMeter {
            get {
                return ResourceManager.GetString("btDisconnMeter", resourceCulture);
            }
        }
        
        public static string btDopParamCopy {
            get {
                return ResourceManager.GetString("btDopParamCopy", resourceCulture);
            }
        }
        
        public static string btEdit {
            get {
                return ResourceManager.GetString("btEdit", resourceCulture);
            }
        }
        
        public static string btnClean {
            get {
                return ResourceManager.GetString("btnClean", resourceCulture);
            }
        }
        
        public static string btnClose {
            get {
                return ResourceManager.GetString("btnClose", resourceCulture);
            }
        }
        
        public static string btnColumnGr {
            get {
                return ResourceManager.GetString("btnColumnGr", resourceCulture);
            }
        }
        
        public static string btnDecLineWidth {
            get {
                return ResourceManager.GetString("btnDecLineWidth", resourceCulture);
            }
        }
        
        public static string btnHideLegend {
            get {
                return ResourceManager.GetString("btnHideLegend", resourceCulture);
            }
        }
        
        public static string btnIncLineWidth {
            get {
                return ResourceManager.GetString("btnIncLineWidth", resourceCulture);
            }
        }
        
        public static string btnLinearGr {
            get {
                return ResourceManager.GetString("btnLinearGr", resourceCulture);
            }
        }
        
        public static string btnLineType {
            get {
                return ResourceManager.GetString("btnLineType", resourceCulture);
            }
        }
        
        public static string btnRoundGr {
            get {
                return ResourceManager.GetString("btnRoundGr", resourceCulture);
            }
        }
        
        public static string btnUnSelectAll {
            get {
                return ResourceManager.GetString("btnUnSelectAll", resourceCulture);
            }
        }
        
        public static string btOk {
            get {
                return ResourceManager.GetString("btOk", resourceCulture);
            }
        }
        
        public static string btPastAdr {
            get {
                return ResourceManager.GetString("btPastAdr", resourceCulture);
            }
        }
        
        public static string btPing {
            get {
                return ResourceManager.GetString("btPing", resourceCulture);
            }
        }
        
        public static string btRefresh {
            get {
                return ResourceManager.GetString("btRefresh", resourceCulture);
            }
        }
        
        public static string btSave {
            get {
                return ResourceManager.GetString("btSave", resourceCulture);
            }
        }
        
        public static string btSaveChange {
            get {
                return ResourceManager.GetString("btSaveChange", resourceCulture);
            }
        }
        
        public static string btSearch {
            get {
                return ResourceManager.GetString("btSearch", resourceCulture);
            }
        }
        
        public static string btShowTree {
            get {
                return ResourceManager.GetString("btShowTree", resourceCulture);
            }
        }
        
        public static string btTestEmail {
            get {
                return ResourceManager.GetString("btTestEmail", resourceCulture);
            }
        }
        
        public static string btWork {
            get {
                return ResourceManager.GetString("btWork", resourceCulture);
            }
        }
        
        public static string cActiveTask {
            get {
                return ResourceManager.GetString("cActiveTask", resourceCulture);
            }
        }
        
        public static string cActivOnly {
            get {
                return ResourceManager.GetString("cActivOnly", resourceCulture);
            }
        }
        
        public static string cAddElement {
            get {
                return ResourceManager.GetString("cAddElement", resourceCulture);
            }
        }
        
        public static string cAddLinkedScript {
            get {
                return ResourceManager.GetString("cAddLinkedScript", resourceCulture);
            }
        }
        
        public static string cAddLinkOK {
            get {
                return ResourceManager.GetString("cAddLinkOK", resourceCulture);
            }
        }
        
        public static string cAddNode {
            get {
                return ResourceManager.GetString("cAddNode", resourceCulture);
            }
        }
        
        public static string cAddParam {
            get {
                return ResourceManager.GetString("cAddParam", resourceCulture);
            }
        }
        
        public static string cAddScheme {
            get {
                return ResourceManager.GetString("cAddScheme", resourceCulture);
            }
        }
        
        public static string cAddSchNew {
            get {
                return ResourceManager.GetString("cAddSchNew", resourceCulture);
            }
        }
        
        public static string cAddTempl {
            get {
                return ResourceManager.GetString("cAddTempl", resourceCulture);
            }
        }
        
        public static string cAdresObj {
            get {
                return ResourceManager.GetString("cAdresObj", resourceCulture);
            }
        }
        
        public static string cAkt1 {
            get {
                return ResourceManager.GetString("cAkt1", resourceCulture);
            }
        }
        
        public static string cAkt2 {
            get {
                return ResourceManager.GetString("cAkt2", resourceCulture);
            }
        }
        
        public static string cAll {
            get {
                return ResourceManager.GetString("cAll", resourceCulture);
            }
        }
        
        public static string cAllAboutTempl {
            get {
                return ResourceManager.GetString("cAllAboutTempl", resourceCulture);
            }
        }
        
        public static string cAllFiles {
            get {
                return ResourceManager.GetString("cAllFiles", resourceCulture);
            }
        }
        
        public static string cAllPoints {
            get {
                return ResourceManager.GetString("cAllPoints", resourceCulture);
            }
        }
        
        public static string cAlphaCommand {
            get {
                return ResourceManager.GetString("cAlphaCommand", resourceCulture);
            }
        }
        
        public static string cAlphaCrc {
            get {
                return ResourceManager.GetString("cAlphaCrc", resourceCulture);
            }
        }
        
        public static string cAlphaErrorCrc {
            get {
                return ResourceManager.GetString("cAlphaErrorCrc", resourceCulture);
            }
        }
        
        public static string cAlphaErrorInterfaceOff {
            get {
                return ResourceManager.GetString("cAlphaErrorInterfaceOff", resourceCulture);
            }
        }
        
        public static string cAlphaErrorMeter {
            get {
                return ResourceManager.GetString("cAlphaErrorMeter", resourceCulture);
            }
        }
        
        public static string cAlphaErrorPass {
            get {
                return ResourceManager.GetString("cAlphaErrorPass", resourceCulture);
            }
        }
        
        public static string cAlphaErrorTimeout {
            get {
                return ResourceManager.GetString("cAlphaErrorTimeout", resourceCulture);
            }
        }
        
        public static string cAlphaErrorWrongCommand {
            get {
                return ResourceManager.GetString("cAlphaErrorWrongCommand", resourceCulture);
            }
        }
        
        public static string cAlphaFrame {
            get {
                return ResourceManager.GetString("cAlphaFrame", resourceCulture);
            }
        }
        
        public static string cAlphaHandshake {
            get {
                return ResourceManager.GetString("cAlphaHandshake", resourceCulture);
            }
        }
        
        public static string cAlphaPass {
            get {
                return ResourceManager.GetString("cAlphaPass", resourceCulture);
            }
        }
        
        public static string cAlphaTimeout {
            get {
                return ResourceManager.GetString("cAlphaTimeout", resourceCulture);
            }
        }
        
        public static string cAlphaUnknown {
            get {
                return ResourceManager.GetString("cAlphaUnknown", resourceCulture);
            }
        }
        
        public static string cAnalysisCompensationMeterData {
            get {
                return ResourceManager.GetString("cAnalysisCompensationMeterData", resourceCulture);
            }
        }
        
        public static string cAnalysisCompensationMeterDataDr {
            get {
                return ResourceManager.GetString("cAnalysisCompensationMeterDataDr", resourceCulture);
            }
        }
        
        public static string cAnotherMeterAns {
            get {
                return ResourceManager.GetString("cAnotherMeterAns", resourceCulture);
            }
        }
        
        public static string cAppErr {
            get {
                return ResourceManager.GetString("cAppErr", resourceCulture);
            }
        }
        
        public static string cAppVers {
            get {
                return ResourceManager.GetString("cAppVers", resourceCulture);
            }
        }
        
        public static string cArchiveSaving {
            get {
                return ResourceManager.GetString("cArchiveSaving", resourceCulture);
            }
        }
        
        public static string cAutoR {
            get {
                return ResourceManager.GetString("cAutoR", resourceCulture);
            }
        }
        
        public static string cAutoread {
            get {
                return ResourceManager.GetString("cAutoread", resourceCulture);
            }
        }
        
        public static string cAutoreadDateRequest {
            get {
                return ResourceManager.GetString("cAutoreadDateRequest", resourceCulture);
            }
        }
        
        public static string cAutoreadRequest {
            get {
                return ResourceManager.GetString("cAutoreadRequest", resourceCulture);
            }
        }
        
        public static string cAutoreadSend {
            get {
                return ResourceManager.GetString("cAutoreadSend", resourceCulture);
            }
        }
        
        public static string cAutoreadZonesSend {
            get {
                return ResourceManager.GetString("cAutoreadZonesSend", resourceCulture);
            }
        }
        
        public static string cAutoSend {
            get {
                return ResourceManager.GetString("cAutoSend", resourceCulture);
            }
        }
        
        public static string cBack {
            get {
                return ResourceManager.GetString("cBack", resourceCulture);
            }
        }
        
        public static string cBackupAborted {
            get {
                return ResourceManager.GetString("cBackupAborted", resourceCulture);
            }
        }
        
        public static string cBackupConfig {
            get {
                return ResourceManager.GetString("cBackupConfig", resourceCulture);
            }
        }
        
        public static string cBackupCopied {
            get {
                return ResourceManager.GetString("cBackupCopied", resourceCulture);
            }
        }
        
        public static string cBackupCopyingError {
            get {
                return ResourceManager.GetString("cBackupCopyingError", resourceCulture);
            }
        }
        
        public static string cBackupCreated {
            get {
                return ResourceManager.GetString("cBackupCreated", resourceCulture);
            }
        }
        
        public static string cBackupData {
            get {
                return ResourceManager.GetString("cBackupData", resourceCulture);
            }
        }
        
        public static string cBackupFile {
            get {
                return ResourceManager.GetString("cBackupFile", resourceCulture);
            }
        }
        
        public static string cBackupFileExists {
            get {
                return ResourceManager.GetString("cBackupFileExists", resourceCulture);
            }
        }
        
        public static string cBackupFileNotSpecified {
            get {
                return ResourceManager.GetString("cBackupFileNotSpecified", resourceCulture);
            }
        }
        
        public static string cBackupIncorrectFileName {
            get {
                return ResourceManager.GetString("cBackupIncorrectFileName", resourceCulture);
            }
        }
        
        public static string cBackuping {
            get {
                return ResourceManager.GetString("cBackuping", resourceCulture);
            }
        }
        
        public static string cBackupingIsInProgress {
            get {
                return ResourceManager.GetString("cBackupingIsInProgress", resourceCulture);
            }
        }
        
        public static string cBackupOperationWillRewriteData {
            get {
                return ResourceManager.GetString("cBackupOperationWillRewriteData", resourceCulture);
            }
        }
        
        public static string cBackupRecoveryError {
            get {
                return ResourceManager.GetString("cBackupRecoveryError", resourceCulture);
            }
        }
        
        public static string cBackupRestored {
            get {
                return ResourceManager.GetString("cBackupRestored", resourceCulture);
            }
        }
        
        public static string cBackupRestoreFailed {
            get {
                return ResourceManager.GetString("cBackupRestoreFailed", resourceCulture);
            }
        }
        
        public static string cBackupSavingCompleteCorrect {
            get {
                return ResourceManager.GetString("cBackupSavingCompleteCorrect", resourceCulture);
            }
        }
        
        public static string cBackupSelectDataError {
            get {
                return ResourceManager.GetString("cBackupSelectDataError", resourceCulture);
            }
        }
        
        public static string cBackupSpecifyBackupFile {
            get {
                return ResourceManager.GetString("cBackupSpecifyBackupFile", resourceCulture);
            }
        }
        
        public static string cBackupSpecifyFile {
            get {
                return ResourceManager.GetString("cBackupSpecifyFile", resourceCulture);
            }
        }
        
        public static string cBackupTypeNotSelected {
            get {
                return ResourceManager.GetString("cBackupTypeNotSelected", resourceCulture);
            }
        }
        
        public static string cBackupWrongDBVersion {
            get {
                return ResourceManager.GetString("cBackupWrongDBVersion", resourceCulture);
            }
        }
        
        public static string cBadKeyHasp1 {
            get {
                return ResourceManager.GetString("cBadKeyHasp1", resourceCulture);
            }
        }
        
        public static string cBadKeyHasp2 {
            get {
                return ResourceManager.GetString("cBadKeyHasp2", resourceCulture);
            }
        }
        
        public static string cbAllEv {
            get {
                return ResourceManager.GetString("cbAllEv", resourceCulture);
            }
        }
        
        public static string cbAutocompens {
            get {
                return ResourceManager.GetString("cbAutocompens", resourceCulture);
            }
        }
        
        public static string cbAutoExpTree {
            get {
                return ResourceManager.GetString("cbAutoExpTree", resourceCulture);
            }
        }
        
        public static string cbAutoRefresh {
            get {
                return ResourceManager.GetString("cbAutoRefresh", resourceCulture);
            }
        }
        
        public static string cbAutoWork {
            get {
                return ResourceManager.GetString("cbAutoWork", resourceCulture);
            }
        }
        
        public static string cbb10hPeriod {
            get {
                return ResourceManager.GetString("cbb10hPeriod", resourceCulture);
            }
        }
        
        public static string cbb11hPeriod {
            get {
                return ResourceManager.GetString("cbb11hPeriod", resourceCulture);
            }
        }
        
        public static string cbb1hPeriod {
            get {
                return ResourceManager.GetString("cbb1hPeriod", resourceCulture);
            }
        }
        
        public static string cbb2hPeriod {
            get {
                return ResourceManager.GetString("cbb2hPeriod", resourceCulture);
            }
        }
        
        public static string cbb3hPeriod {
            get {
                return ResourceManager.GetString("cbb3hPeriod", resourceCulture);
            }
        }
        
        public static string cbb4hPeriod {
            get {
                return ResourceManager.GetString("cbb4hPeriod", resourceCulture);
            }
        }
        
        public static string cbb5hPeriod {
            get {
                return ResourceManager.GetString("cbb5hPeriod", resourceCulture);
            }
        }
        
        public static string cbb6hPeriod {
            get {
                return ResourceManager.GetString("cbb6hPeriod", resourceCulture);
            }
        }
        
        public static string cbb7hPeriod {
            get {
                return ResourceManager.GetString("cbb7hPeriod", resourceCulture);
            }
        }
        
        public static string cbb8hPeriod {
            get {
                return ResourceManager.GetString("cbb8hPeriod", resourceCulture);
            }
        }
        
        public static string cbb9hPeriod {
            get {
                return ResourceManager.GetString("cbb9hPeriod", resourceCulture);
            }
        }
        
        public static string cbbAllPeriod {
            get {
                return ResourceManager.GetString("cbbAllPeriod", resourceCulture);
            }
        }
        
        public static string cbbDayPeriod {
            get {
                return ResourceManager.GetString("cbbDayPeriod", resourceCulture);
            }
        }
        
        public static string cbbHalfDayPeriod {
            get {
                return ResourceManager.GetString("cbbHalfDayPeriod", resourceCulture);
            }
        }
        
        public static string cbCacheRep {
            get {
                return ResourceManager.GetString("cbCacheRep", resourceCulture);
            }
        }
        
        public static string cbCalcMode0 {
            get {
                return ResourceManager.GetString("cbCalcMode0", resourceCulture);
            }
        }
        
        public static string cbCalcMode1 {
            get {
                return ResourceManager.GetString("cbCalcMode1", resourceCulture);
            }
        }
        
        public static string cbCalcMode2 {
            get {
                return ResourceManager.GetString("cbCalcMode2", resourceCulture);
            }
        }
        
        public static string cbCopyCol {
            get {
                return ResourceManager.GetString("cbCopyCol", resourceCulture);
            }
        }
        
        public static string cbCopyRow {
            get {
                return ResourceManager.GetString("cbCopyRow", resourceCulture);
            }
        }
        
        public static string cbCountType0 {
            get {
                return ResourceManager.GetString("cbCountType0", resourceCulture);
            }
        }
        
        public static string cbCountType1 {
            get {
                return ResourceManager.GetString("cbCountType1", resourceCulture);
            }
        }
        
        public static string cbCountType2 {
            get {
                return ResourceManager.GetString("cbCountType2", resourceCulture);
            }
        }
        
        public static string cbCriticEv {
            get {
                return ResourceManager.GetString("cbCriticEv", resourceCulture);
            }
        }
        
        public static string cbDay {
            get {
                return ResourceManager.GetString("cbDay", resourceCulture);
            }
        }
        
        public static string cbDelAll {
            get {
                return ResourceManager.GetString("cbDelAll", resourceCulture);
            }
        }
        
        public static string cbDelData {
            get {
                return ResourceManager.GetString("cbDelData", resourceCulture);
            }
        }
        
        public static string cbDelDayGraph {
            get {
                return ResourceManager.GetString("cbDelDayGraph", resourceCulture);
            }
        }
        
        public static string cbDelDuplicates {
            get {
                return ResourceManager.GetString("cbDelDuplicates", resourceCulture);
            }
        }
        
        public static string cbDelJournal {
            get {
                return ResourceManager.GetString("cbDelJournal", resourceCulture);
            }
        }
        
        public static string cbDelJournal2 {
            get {
                return ResourceManager.GetString("cbDelJournal2", resourceCulture);
            }
        }
        
        public static string cbDelParamM {
            get {
                return ResourceManager.GetString("cbDelParamM", resourceCulture);
            }
        }
        
        public static string cbDelPrognosis {
            get {
                return ResourceManager.GetString("cbDelPrognosis", resourceCulture);
            }
        }
        
        public static string cBdWriteError {
            get {
                return ResourceManager.GetString("cBdWriteError", resourceCulture);
            }
        }
        
        public static string cbFullDataSend {
            get {
                return ResourceManager.GetString("cbFullDataSend", resourceCulture);
            }
        }
        
        public static string cBillItog {
            get {
                return ResourceManager.GetString("cBillItog", resourceCulture);
            }
        }
        
        public static string cBillR {
            get {
                return ResourceManager.GetString("cBillR", resourceCulture);
            }
        }
        
        public static string cBillRI {
            get {
                return ResourceManager.GetString("cBillRI", resourceCulture);
            }
        }
        
        public static string cBindErrUSPD {
            get {
                return ResourceManager.GetString("cBindErrUSPD", resourceCulture);
            }
        }
        
        public static string cBindFiderErr {
            get {
                return ResourceManager.GetString("cBindFiderErr", resourceCulture);
            }
        }
        
        public static string cbLastSimb {
            get {
                return ResourceManager.GetString("cbLastSimb", resourceCulture);
            }
        }
        
        public static string cbLastValue {
            get {
                return ResourceManager.GetString("cbLastValue", resourceCulture);
            }
        }
        
        public static string cbMaxLevelTree {
            get {
                return ResourceManager.GetString("cbMaxLevelTree", resourceCulture);
            }
        }
        
        public static string cbMonth {
            get {
                return ResourceManager.GetString("cbMonth", resourceCulture);
            }
        }
        
        public static string cBottom {
            get {
                return ResourceManager.GetString("cBottom", resourceCulture);
            }
        }
        
        public static string cbPeriod {
            get {
                return ResourceManager.GetString("cbPeriod", resourceCulture);
            }
        }
        
        public static string cbPost {
            get {
                return ResourceManager.GetString("cbPost", resourceCulture);
            }
        }
        
        public static string cbReindex {
            get {
                return ResourceManager.GetString("cbReindex", resourceCulture);
            }
        }
        
        public static string cbRevertDir {
            get {
                return ResourceManager.GetString("cbRevertDir", resourceCulture);
            }
        }
        
        public static string cbScriptEv {
            get {
                return ResourceManager.GetString("cbScriptEv", resourceCulture);
            }
        }
        
        public static string cbSelectPoint {
            get {
                return ResourceManager.GetString("cbSelectPoint", resourceCulture);
            }
        }
        
        public static string cbSend {
            get {
                return ResourceManager.GetString("cbSend", resourceCulture);
            }
        }
        
        public static string cbShowOnlyCritical {
            get {
                return ResourceManager.GetString("cbShowOnlyCritical", resourceCulture);
            }
        }
        
        public static string cbShowOnlyScript {
            get {
                return ResourceManager.GetString("cbShowOnlyScript", resourceCulture);
            }
        }
        
        public static string cbShowSerial {
            get {
                return ResourceManager.GetString("cbShowSerial", resourceCulture);
            }
        }
        
        public static string cbSutShift {
            get {
                return ResourceManager.GetString("cbSutShift", resourceCulture);
            }
        }
        
        public static string cbTakeKoefMeter {
            get {
                return ResourceManager.GetString("cbTakeKoefMeter", resourceCulture);
            }
        }
        
        public static string cbUseESign {
            get {
                return ResourceManager.GetString("cbUseESign", resourceCulture);
            }
        }
        
        public static string cbUseLog {
            get {
                return ResourceManager.GetString("cbUseLog", resourceCulture);
            }
        }
        
        public static string cbVacuum {
            get {
                return ResourceManager.GetString("cbVacuum", resourceCulture);
            }
        }
        
        public static string cbWithout4950 {
            get {
                return ResourceManager.GetString("cbWithout4950", resourceCulture);
            }
        }
        
        public static string cByte {
            get {
                return ResourceManager.GetString("cByte", resourceCulture);
            }
        }
        
        public static string cBytKey {
            get {
                return ResourceManager.GetString("cBytKey", resourceCulture);
            }
        }
        
        public static string cCacheDel {
            get {
                return ResourceManager.GetString("cCacheDel", resourceCulture);
            }
        }
        
        public static string cCacheEmpty {
            get {
                return ResourceManager.GetString("cCacheEmpty", resourceCulture);
            }
        }
        
        public static string cCacheEmptySuc {
            get {
                return ResourceManager.GetString("cCacheEmptySuc", resourceCulture);
            }
        }
        
        public static string cCacheImg {
            get {
                return ResourceManager.GetString("cCacheImg", resourceCulture);
            }
        }
        
        public static string cCalcAutoreadError {
            get {
                return ResourceManager.GetString("cCalcAutoreadError", resourceCulture);
            }
        }
        
        public static string cCannotMesure {
            get {
                return ResourceManager.GetString("cCannotMesure", resourceCulture);
            }
        }
        
        public static string cCDMAError {
            get {
                return ResourceManager.GetString("cCDMAError", resourceCulture);
            }
        }
        
        public static string cCenter {
            get {
                return ResourceManager.GetString("cCenter", resourceCulture);
            }
        }
        
        public static string cCheckConnect {
            get {
                return ResourceManager.GetString("cCheckConnect", resourceCulture);
            }
        }
        
        public static string cCheckUpdates {
            get {
                return ResourceManager.GetString("cCheckUpdates", resourceCulture);
            }
        }
        
        public static string cChoose {
            get {
                return ResourceManager.GetString("cChoose", resourceCulture);
            }
        }
        
        public static string cChooseCreateDoc {
            get {
                return ResourceManager.GetString("cChooseCreateDoc", resourceCulture);
            }
        }
        
        public static string cChooseDataFile {
            get {
                return ResourceManager.GetString("cChooseDataFile", resourceCulture);
            }
        }
        
        public static string cChooseDelParam {
            get {
                return ResourceManager.GetString("cChooseDelParam", resourceCulture);
            }
        }
        
        public static string cChooseDelTempl {
            get {
                return ResourceManager.GetString("cChooseDelTempl", resourceCulture);
            }
        }
        
        public static string cChooseEditParam {
            get {
                return ResourceManager.GetString("cChooseEditParam", resourceCulture);
            }
        }
        
        public static string cChooseEditTempl {
            get {
                return ResourceManager.GetString("cChooseEditTempl", resourceCulture);
            }
        }
        
        public static string cChooseFileImp {
            get {
                return ResourceManager.GetString("cChooseFileImp", resourceCulture);
            }
        }
        
        public static string cChooseGr {
            get {
                return ResourceManager.GetString("cChooseGr", resourceCulture);
            }
        }
        
        public static string cChooseGrImport {
            get {
                return ResourceManager.GetString("cChooseGrImport", resourceCulture);
            }
        }
        
        public static string cChooseGroup {
            get {
                return ResourceManager.GetString("cChooseGroup", resourceCulture);
            }
        }
        
        public static string cChooseNodeDel {
            get {
                return ResourceManager.GetString("cChooseNodeDel", resourceCulture);
            }
        }
        
        public static string cChooseNodeEdit {
            get {
                return ResourceManager.GetString("cChooseNodeEdit", resourceCulture);
            }
        }
        
        public static string cChooseParamAP {
            get {
                return ResourceManager.GetString("cChooseParamAP", resourceCulture);
            }
        }
        
        public static string cChooseTempl {
            get {
                return ResourceManager.GetString("cChooseTempl", resourceCulture);
            }
        }
        
        public static string cChooseTemplFile {
            get {
                return ResourceManager.GetString("cChooseTemplFile", resourceCulture);
            }
        }
        
        public static string cClass12Error {
            get {
                return ResourceManager.GetString("cClass12Error", resourceCulture);
            }
        }
        
        public static string cClConnect {
            get {
                return ResourceManager.GetString("cClConnect", resourceCulture);
            }
        }
        
        public static string cClDisconnect {
            get {
                return ResourceManager.GetString("cClDisconnect", resourceCulture);
            }
        }
        
        public static string cCleanBuffer {
            get {
                return ResourceManager.GetString("cCleanBuffer", resourceCulture);
            }
        }
        
        public static string cCleanBufferGarbage {
            get {
                return ResourceManager.GetString("cCleanBufferGarbage", resourceCulture);
            }
        }
        
        public static string cCleanCache {
            get {
                return ResourceManager.GetString("cCleanCache", resourceCulture);
            }
        }
        
        public static string cClientDisconnect {
            get {
                return ResourceManager.GetString("cClientDisconnect", resourceCulture);
            }
        }
        
        public static string cClientDisconnectErr {
            get {
                return ResourceManager.GetString("cClientDisconnectErr", resourceCulture);
            }
        }
        
        public static string cCloseConnection {
            get {
                return ResourceManager.GetString("cCloseConnection", resourceCulture);
            }
        }
        
        public static string cCloseError {
            get {
                return ResourceManager.GetString("cCloseError", resourceCulture);
            }
        }
        
        public static string cCloseProgram {
            get {
                return ResourceManager.GetString("cCloseProgram", resourceCulture);
            }
        }
        
        public static string cClosing {
            get {
                return ResourceManager.GetString("cClosing", resourceCulture);
            }
        }
        
        public static string cColorElem {
            get {
                return ResourceManager.GetString("cColorElem", resourceCulture);
            }
        }
        
        public static string cColorFirstLimit {
            get {
                return ResourceManager.GetString("cColorFirstLimit", resourceCulture);
            }
        }
        
        public static string cColorMax {
            get {
                return ResourceManager.GetString("cColorMax", resourceCulture);
            }
        }
        
        public static string cColorOff {
            get {
                return ResourceManager.GetString("cColorOff", resourceCulture);
            }
        }
        
        public static string cColorState {
            get {
                return ResourceManager.GetString("cColorState", resourceCulture);
            }
        }
        
        public static string cColorTransp {
            get {
                return ResourceManager.GetString("cColorTransp", resourceCulture);
            }
        }
        
        public static string cCommandAccesError {
            get {
                return ResourceManager.GetString("cCommandAccesError", resourceCulture);
            }
        }
        
        public static string cCommandNotSupported {
            get {
                return ResourceManager.GetString("cCommandNotSupported", resourceCulture);
            }
        }
        
        public static string cCommandParamCountError {
            get {
                return ResourceManager.GetString("cCommandParamCountError", resourceCulture);
            }
        }
        
        public static string cCommandParamError {
            get {
                return ResourceManager.GetString("cCommandParamError", resourceCulture);
            }
        }
        
        public static string cCommandSend {
            get {
                return ResourceManager.GetString("cCommandSend", resourceCulture);
            }
        }
        
        public static string cCommutationError {
            get {
                return ResourceManager.GetString("cCommutationError", resourceCulture);
            }
        }
        
        public static string cCommutationErrorM2 {
            get {
                return ResourceManager.GetString("cCommutationErrorM2", resourceCulture);
            }
        }
        
        public static string cConfirmFileSend {
            get {
                return ResourceManager.GetString("cConfirmFileSend", resourceCulture);
            }
        }
        
        public static string cConnect {
            get {
                return ResourceManager.GetString("cConnect", resourceCulture);
            }
        }
        
        public static string cConnectDB {
            get {
                return ResourceManager.GetString("cConnectDB", resourceCulture);
            }
        }
        
        public static string cConnectDbSuccess {
            get {
                return ResourceManager.GetString("cConnectDbSuccess", resourceCulture);
            }
        }
        
        public static string cConnectError2 {
            get {
                return ResourceManager.GetString("cConnectError2", resourceCulture);
            }
        }
        
        public static string cConnectionError {
            get {
                return ResourceManager.GetString("cConnectionError", resourceCulture);
            }
        }
        
        public static string cConnectionError2 {
            get {
                return ResourceManager.GetString("cConnectionError2", resourceCulture);
            }
        }
        
        public static string cConnectNewDB {
            get {
                return ResourceManager.GetString("cConnectNewDB", resourceCulture);
            }
        }
        
        public static string cConnectPortNotSet {
            get {
                return ResourceManager.GetString("cConnectPortNotSet", resourceCulture);
            }
        }
        
        public static string cConnectTypeNotSupported {
            get {
                return ResourceManager.GetString("cConnectTypeNotSupported", resourceCulture);
            }
        }
        
        public static string cConsumption {
            get {
                return ResourceManager.GetString("cConsumption", resourceCulture);
            }
        }
        
        public static string cContTempl {
            get {
                return ResourceManager.GetString("cContTempl", resourceCulture);
            }
        }
        
        public static string cCoordFound {
            get {
                return ResourceManager.GetString("cCoordFound", resourceCulture);
            }
        }
        
        public static string cCoordNotFound {
            get {
                return ResourceManager.GetString("cCoordNotFound", resourceCulture);
            }
        }
        
        public static string cCopy {
            get {
                return ResourceManager.GetString("cCopy", resourceCulture);
            }
        }
        
        public static string cCopying {
            get {
                return ResourceManager.GetString("cCopying", resourceCulture);
            }
        }
        
        public static string cCorrect {
            get {
                return ResourceManager.GetString("cCorrect", resourceCulture);
            }
        }
        
        public static string cCorrector {
            get {
                return ResourceManager.GetString("cCorrector", resourceCulture);
            }
        }
        
        public static string cCounter {
            get {
                return ResourceManager.GetString("cCounter", resourceCulture);
            }
        }
        
        public static string cCrcError {
            get {
                return ResourceManager.GetString("cCrcError", resourceCulture);
            }
        }
        
        public static string cCreateAbbError {
            get {
                return ResourceManager.GetString("cCreateAbbError", resourceCulture);
            }
        }
        
        public static string cCreateClassError {
            get {
                return ResourceManager.GetString("cCreateClassError", resourceCulture);
            }
        }
        
        public static string cCreateDB {
            get {
                return ResourceManager.GetString("cCreateDB", resourceCulture);
            }
        }
        
        public static string cCreatePointErr {
            get {
                return ResourceManager.GetString("cCreatePointErr", resourceCulture);
            }
        }
        
        public static string cCreateTempl {
            get {
                return ResourceManager.GetString("cCreateTempl", resourceCulture);
            }
        }
        
        public static string cCreateUP {
            get {
                return ResourceManager.GetString("cCreateUP", resourceCulture);
            }
        }
        
        public static string cCurrentReadingsSend {
            get {
                return ResourceManager.GetString("cCurrentReadingsSend", resourceCulture);
            }
        }
        
        public static string cCurVers {
            get {
                return ResourceManager.GetString("cCurVers", resourceCulture);
            }
        }
        
        public static string cCustomBackup {
            get {
                return ResourceManager.GetString("cCustomBackup", resourceCulture);
            }
        }
        
        public static string cDAfull {
            get {
                return ResourceManager.GetString("cDAfull", resourceCulture);
            }
        }
        
        public static string cDailyReadNotNeed {
            get {
                return ResourceManager.GetString("cDailyReadNotNeed", resourceCulture);
            }
        }
        
        public static string cDAnoData {
            get {
                return ResourceManager.GetString("cDAnoData", resourceCulture);
            }
        }
        
        public static string cDAnotFull {
            get {
                return ResourceManager.GetString("cDAnotFull", resourceCulture);
            }
        }
        
        public static string cDataLengthError {
            get {
                return ResourceManager.GetString("cDataLengthError", resourceCulture);
            }
        }
        
        public static string cDataNotSave {
            get {
                return ResourceManager.GetString("cDataNotSave", resourceCulture);
            }
        }
        
        public static string cDataRead {
            get {
                return ResourceManager.GetString("cDataRead", resourceCulture);
            }
        }
        
        public static string cDataSend {
            get {
                return ResourceManager.GetString("cDataSend", resourceCulture);
            }
        }
        
        public static string cDataTranslateFail {
            get {
                return ResourceManager.GetString("cDataTranslateFail", resourceCulture);
            }
        }
        
        public static string cDataTypeFider {
            get {
                return ResourceManager.GetString("cDataTypeFider", resourceCulture);
            }
        }
        
        public static string cDate {
            get {
                return ResourceManager.GetString("cDate", resourceCulture);
            }
        }
        
        public static string cDateInDB {
            get {
                return ResourceManager.GetString("cDateInDB", resourceCulture);
            }
        }
        
        public static string cDateSchemeRefresh {
            get {
                return ResourceManager.GetString("cDateSchemeRefresh", resourceCulture);
            }
        }
        
        public static string cDateTime {
            get {
                return ResourceManager.GetString("cDateTime", resourceCulture);
            }
        }
        
        public static string cDateTime2 {
            get {
                return ResourceManager.GetString("cDateTime2", resourceCulture);
            }
        }
        
        public static string cDays {
            get {
                return ResourceManager.GetString("cDays", resourceCulture);
            }
        }
        
        public static string cDayType {
            get {
                return ResourceManager.GetString("cDayType", resourceCulture);
            }
        }
        
        public static string cDB {
            get {
                return ResourceManager.GetString("cDB", resourceCulture);
            }
        }
        
        public static string cDB2 {
            get {
                return ResourceManager.GetString("cDB2", resourceCulture);
            }
        }
        
        public static string cDbConnectionError {
            get {
                return ResourceManager.GetString("cDbConnectionError", resourceCulture);
            }
        }
        
        public static string cDBCreateOK {
            get {
                return ResourceManager.GetString("cDBCreateOK", resourceCulture);
            }
        }
        
        public static string cDBName1 {
            get {
                return ResourceManager.GetString("cDBName1", resourceCulture);
            }
        }
        
        public static string cDBNotExist {
            get {
                return ResourceManager.GetString("cDBNotExist", resourceCulture);
            }
        }
        
        public static string cDbTypeNotSupported {
            get {
                return ResourceManager.GetString("cDbTypeNotSupported", resourceCulture);
            }
        }
        
        public static string cDBvers {
            get {
                return ResourceManager.GetString("cDBvers", resourceCulture);
            }
        }
        
        public static string cDCUFWUpdate {
            get {
                return ResourceManager.GetString("cDCUFWUpdate", resourceCulture);
            }
        }
        
        public static string cDCUFWUpdateError {
            get {
                return ResourceManager.GetString("cDCUFWUpdateError", resourceCulture);
            }
        }
        
        public static string cDCUFWUpdateSuccess {
            get {
                return ResourceManager.GetString("cDCUFWUpdateSuccess", resourceCulture);
            }
        }
        
        public static string cDelAccept {
            get {
                return ResourceManager.GetString("cDelAccept", resourceCulture);
            }
        }
        
        public static string cDelElem {
            get {
                return ResourceManager.GetString("cDelElem", resourceCulture);
            }
        }
        
        public static string cDelete {
            get {
                return ResourceManager.GetString("cDelete", resourceCulture);
            }
        }
        
        public static string cDelGr {
            get {
                return ResourceManager.GetString("cDelGr", resourceCulture);
            }
        }
        
        public static string cDelNode {
            get {
                return ResourceManager.GetString("cDelNode", resourceCulture);
            }
        }
        
        public static string cDelParam {
            get {
                return ResourceManager.GetString("cDelParam", resourceCulture);
            }
        }
        
        public static string cDelRep {
            get {
                return ResourceManager.GetString("cDelRep", resourceCulture);
            }
        }
        
        public static string cDelSchemes {
            get {
                return ResourceManager.GetString("cDelSchemes", resourceCulture);
            }
        }
        
        public static string cDelTempl {
            get {
                return ResourceManager.GetString("cDelTempl", resourceCulture);
            }
        }
        
        public static string cDiff {
            get {
                return ResourceManager.GetString("cDiff", resourceCulture);
            }
        }
        
        public static string cDirDel {
            get {
                return ResourceManager.GetString("cDirDel", resourceCulture);
            }
        }
        
        public static string cDirectionAll {
            get {
                return ResourceManager.GetString("cDirectionAll", resourceCulture);
            }
        }
        
        public static string cDirShow {
            get {
                return ResourceManager.GetString("cDirShow", resourceCulture);
            }
        }
        
        public static string cDisableNodeIcons {
            get {
                return ResourceManager.GetString("cDisableNodeIcons", resourceCulture);
            }
        }
        
        public static string cDispatch {
            get {
                return ResourceManager.GetString("cDispatch", resourceCulture);
            }
        }
        
        public static string cDlgExport {
            get {
                return ResourceManager.GetString("cDlgExport", resourceCulture);
            }
        }
        
        public static string cDoCopy {
            get {
                return ResourceManager.GetString("cDoCopy", resourceCulture);
            }
        }
        
        public static string cDontNeedUp {
            get {
                return ResourceManager.GetString("cDontNeedUp", resourceCulture);
            }
        }
        
        public static string cDopInfo {
            get {
                return ResourceManager.GetString("cDopInfo", resourceCulture);
            }
        }
        
        public static string cDr {
            get {
                return ResourceManager.GetString("cDr", resourceCulture);
            }
        }
        
        public static string cDrs {
            get {
                return ResourceManager.GetString("cDrs", resourceCulture);
            }
        }
        
        public static string cDuration {
            get {
                return ResourceManager.GetString("cDuration", resourceCulture);
            }
        }
        
        public static string cEditElem {
            get {
                return ResourceManager.GetString("cEditElem", resourceCulture);
            }
        }
        
        public static string cEditNode {
            get {
                return ResourceManager.GetString("cEditNode", resourceCulture);
            }
        }
        
        public static string cEditParam {
            get {
                return ResourceManager.GetString("cEditParam", resourceCulture);
            }
        }
        
        public static string cEditScheme {
            get {
                return ResourceManager.GetString("cEditScheme", resourceCulture);
            }
        }
        
        public static string cEditTempl {
            get {
                return ResourceManager.GetString("cEditTempl", resourceCulture);
            }
        }
        
        public static string cElement {
            get {
                return ResourceManager.GetString("cElement", resourceCulture);
            }
        }
        
        public static string cElParam {
            get {
                return ResourceManager.GetString("cElParam", resourceCulture);
            }
        }
        
        public static string cEndFileSend {
            get {
                return ResourceManager.GetString("cEndFileSend", resourceCulture);
            }
        }
        
        public static string cEndScript {
            get {
                return ResourceManager.GetString("cEndScript", resourceCulture);
            }
        }
        
        public static string cEnterPWSysUser {
            get {
                return ResourceManager.GetString("cEnterPWSysUser", resourceCulture);
            }
        }
        
        public static string cErrAccount {
            get {
                return ResourceManager.GetString("cErrAccount", resourceCulture);
            }
        }
        
        public static string cErrAddFider {
            get {
                return ResourceManager.GetString("cErrAddFider", resourceCulture);
            }
        }
        
        public static string cErrAddFiderMet {
            get {
                return ResourceManager.GetString("cErrAddFiderMet", resourceCulture);
            }
        }
        
        public static string cErrAddFiderMet2 {
            get {
                return ResourceManager.GetString("cErrAddFiderMet2", resourceCulture);
            }
        }
        
        public static string cErrAddLink {
            get {
                return ResourceManager.GetString("cErrAddLink", resourceCulture);
            }
        }
        
        public static string cErrAddRepDB {
            get {
                return ResourceManager.GetString("cErrAddRepDB", resourceCulture);
            }
        }
        
        public static string cErrAddRepPar {
            get {
                return ResourceManager.GetString("cErrAddRepPar", resourceCulture);
            }
        }
        
        public static string cErrAddScheme {
            get {
                return ResourceManager.GetString("cErrAddScheme", resourceCulture);
            }
        }
        
        public static string cErrBeginTime {
            get {
                return ResourceManager.GetString("cErrBeginTime", resourceCulture);
            }
        }
        
        public static string cErrCalcGraph {
            get {
                return ResourceManager.GetString("cErrCalcGraph", resourceCulture);
            }
        }
        
        public static string cErrConfFileStruct {
            get {
                return ResourceManager.GetString("cErrConfFileStruct", resourceCulture);
            }
        }
        
        public static string cErrConnect {
            get {
                return ResourceManager.GetString("cErrConnect", resourceCulture);
            }
        }
        
        public static string cErrConnectObj {
            get {
                return ResourceManager.GetString("cErrConnectObj", resourceCulture);
            }
        }
        
        public static string cErrCoordIncorrect {
            get {
                return ResourceManager.GetString("cErrCoordIncorrect", resourceCulture);
            }
        }
        
        public static string cErrCoordSet {
            get {
                return ResourceManager.GetString("cErrCoordSet", resourceCulture);
            }
        }
        
        public static string cErrCreateCalcGroup {
            get {
                return ResourceManager.GetString("cErrCreateCalcGroup", resourceCulture);
            }
        }
        
        public static string cErrCreateDB {
            get {
                return ResourceManager.GetString("cErrCreateDB", resourceCulture);
            }
        }
        
        public static string cErrCreateNod {
            get {
                return ResourceManager.GetString("cErrCreateNod", resourceCulture);
            }
        }
        
        public static string cErrCreateTempl {
            get {
                return ResourceManager.GetString("cErrCreateTempl", resourceCulture);
            }
        }
        
        public static string cErrDelFiderMet {
            get {
                return ResourceManager.GetString("cErrDelFiderMet", resourceCulture);
            }
        }
        
        public static string cErrDelNode {
            get {
                return ResourceManager.GetString("cErrDelNode", resourceCulture);
            }
        }
        
        public static string cErrDelParam {
            get {
                return ResourceManager.GetString("cErrDelParam", resourceCulture);
            }
        }
        
        public static string cErrDelTempl {
            get {
                return ResourceManager.GetString("cErrDelTempl", resourceCulture);
            }
        }
        
        public static string cErrDiff {
            get {
                return ResourceManager.GetString("cErrDiff", resourceCulture);
            }
        }
        
        public static string cErrEditNode {
            get {
                return ResourceManager.GetString("cErrEditNode", resourceCulture);
            }
        }
        
        public static string cErrEditTempl {
            get {
                return ResourceManager.GetString("cErrEditTempl", resourceCulture);
            }
        }
        
        public static string cErrEnd {
            get {
                return ResourceManager.GetString("cErrEnd", resourceCulture);
            }
        }
        
        public static string cErrExecSQL {
            get {
                return ResourceManager.GetString("cErrExecSQL", resourceCulture);
            }
        }
        
        public static string cErrExport {
            get {
                return ResourceManager.GetString("cErrExport", resourceCulture);
            }
        }
        
        public static string cErrExportRep {
            get {
                return ResourceManager.GetString("cErrExportRep", resourceCulture);
            }
        }
        
        public static string cErrFider1 {
            get {
                return ResourceManager.GetString("cErrFider1", resourceCulture);
            }
        }
        
        public static string cErrFider2 {
            get {
                return ResourceManager.GetString("cErrFider2", resourceCulture);
            }
        }
        
        public static string cErrFider3 {
            get {
                return ResourceManager.GetString("cErrFider3", resourceCulture);
            }
        }
        
        public static string cErrFider4 {
            get {
                return ResourceManager.GetString("cErrFider4", resourceCulture);
            }
        }
        
        public static string cErrFider5 {
            get {
                return ResourceManager.GetString("cErrFider5", resourceCulture);
            }
        }
        
        public static string cErrFider6 {
            get {
                return ResourceManager.GetString("cErrFider6", resourceCulture);
            }
        }
        
        public static string cErrFider7 {
            get {
                return ResourceManager.GetString("cErrFider7", resourceCulture);
            }
        }
        
        public static string cErrFiderDuplicate {
            get {
                return ResourceManager.GetString("cErrFiderDuplicate", resourceCulture);
            }
        }
        
        public static string cErrFiderNotFound {
            get {
                return ResourceManager.GetString("cErrFiderNotFound", resourceCulture);
            }
        }
        
        public static string cErrHaspVers1 {
            get {
                return ResourceManager.GetString("cErrHaspVers1", resourceCulture);
            }
        }
        
        public static string cErrHaspVers2 {
            get {
                return ResourceManager.GetString("cErrHaspVers2", resourceCulture);
            }
        }
        
        public static string cErrImportRep {
            get {
                return ResourceManager.GetString("cErrImportRep", resourceCulture);
            }
        }
        
        public static string cErrImportRepCritic {
            get {
                return ResourceManager.GetString("cErrImportRepCritic", resourceCulture);
            }
        }
        
        public static string cErrLoadDataFromFile {
            get {
                return ResourceManager.GetString("cErrLoadDataFromFile", resourceCulture);
            }
        }
        
        public static string cErrLoadRep {
            get {
                return ResourceManager.GetString("cErrLoadRep", resourceCulture);
            }
        }
        
        public static string cErrLoadRepDB {
            get {
                return ResourceManager.GetString("cErrLoadRepDB", resourceCulture);
            }
        }
        
        public static string cErrLoadString {
            get {
                return ResourceManager.GetString("cErrLoadString", resourceCulture);
            }
        }
        
        public static string cErrLog {
            get {
                return ResourceManager.GetString("cErrLog", resourceCulture);
            }
        }
        
        public static string cErrMeterUpdate {
            get {
                return ResourceManager.GetString("cErrMeterUpdate", resourceCulture);
            }
        }
        
        public static string cErrMetodName {
            get {
                return ResourceManager.GetString("cErrMetodName", resourceCulture);
            }
        }
        
        public static string cErrNoDataRecalc {
            get {
                return ResourceManager.GetString("cErrNoDataRecalc", resourceCulture);
            }
        }
        
        public static string cErrNoFiderForLink {
            get {
                return ResourceManager.GetString("cErrNoFiderForLink", resourceCulture);
            }
        }
        
        public static string cErrOpenFile {
            get {
                return ResourceManager.GetString("cErrOpenFile", resourceCulture);
            }
        }
        
        public static string cError {
            get {
                return ResourceManager.GetString("cError", resourceCulture);
            }
        }
        
        public static string cError1 {
            get {
                return ResourceManager.GetString("cError1", resourceCulture);
            }
        }
        
        public static string cErrorAnalysisCompensationMeterData {
            get {
                return ResourceManager.GetString("cErrorAnalysisCompensationMeterData", resourceCulture);
            }
        }
        
        public static string cErrorCode {
            get {
                return ResourceManager.GetString("cErrorCode", resourceCulture);
            }
        }
        
        public static string cErrorCommand {
            get {
                return ResourceManager.GetString("cErrorCommand", resourceCulture);
            }
        }
        
        public static string cErrorGetSerial {
            get {
                return ResourceManager.GetString("cErrorGetSerial", resourceCulture);
            }
        }
        
        public static string cErrReadingAutoCalc {
            get {
                return ResourceManager.GetString("cErrReadingAutoCalc", resourceCulture);
            }
        }
        
        public static string cErrReadVersDB {
            get {
                return ResourceManager.GetString("cErrReadVersDB", resourceCulture);
            }
        }
        
        public static string cErrRecCalcBegin {
            get {
                return ResourceManager.GetString("cErrRecCalcBegin", resourceCulture);
            }
        }
        
        public static string cErrSaveTempl {
            get {
                return ResourceManager.GetString("cErrSaveTempl", resourceCulture);
            }
        }
        
        public static string cErrSelect {
            get {
                return ResourceManager.GetString("cErrSelect", resourceCulture);
            }
        }
        
        public static string cErrSetupDB {
            get {
                return ResourceManager.GetString("cErrSetupDB", resourceCulture);
            }
        }
        
        public static string cErrStartReadingNotFound {
            get {
                return ResourceManager.GetString("cErrStartReadingNotFound", resourceCulture);
            }
        }
        
        public static string cErrStructFile {
            get {
                return ResourceManager.GetString("cErrStructFile", resourceCulture);
            }
        }
        
        public static string cErrTypeDev {
            get {
                return ResourceManager.GetString("cErrTypeDev", resourceCulture);
            }
        }
        
        public static string cErrTypeMet {
            get {
                return ResourceManager.GetString("cErrTypeMet", resourceCulture);
            }
        }
        
        public static string cErrTypePoint {
            get {
                return ResourceManager.GetString("cErrTypePoint", resourceCulture);
            }
        }
        
        public static string cErrTypeRes {
            get {
                return ResourceManager.GetString("cErrTypeRes", resourceCulture);
            }
        }
        
        public static string cErrUpDB {
            get {
                return ResourceManager.GetString("cErrUpDB", resourceCulture);
            }
        }
        
        public static string cErrUser {
            get {
                return ResourceManager.GetString("cErrUser", resourceCulture);
            }
        }
        
        public static string cEventsRequest {
            get {
                return ResourceManager.GetString("cEventsRequest", resourceCulture);
            }
        }
        
        public static string cEvScript {
            get {
                return ResourceManager.GetString("cEvScript", resourceCulture);
            }
        }
        
        public static string cException {
            get {
                return ResourceManager.GetString("cException", resourceCulture);
            }
        }
        
        public static string cExec {
            get {
                return ResourceManager.GetString("cExec", resourceCulture);
            }
        }
        
        public static string cExec1 {
            get {
                return ResourceManager.GetString("cExec1", resourceCulture);
            }
        }
        
        public static string cExec2 {
            get {
                return ResourceManager.GetString("cExec2", resourceCulture);
            }
        }
        
        public static string cExit {
            get {
                return ResourceManager.GetString("cExit", resourceCulture);
            }
        }
        
        public static string cExportOk {
            get {
                return ResourceManager.GetString("cExportOk", resourceCulture);
            }
        }
        
        public static string cExpTablNo {
            get {
                return ResourceManager.GetString("cExpTablNo", resourceCulture);
            }
        }
        
        public static string cExpTempl {
            get {
                return ResourceManager.GetString("cExpTempl", resourceCulture);
            }
        }
        
        public static string cExtParams {
            get {
                return ResourceManager.GetString("cExtParams", resourceCulture);
            }
        }
        
        public static string cFactReq {
            get {
                return ResourceManager.GetString("cFactReq", resourceCulture);
            }
        }
        
        public static string cFider {
            get {
                return ResourceManager.GetString("cFider", resourceCulture);
            }
        }
        
        public static string cFiderNEK {
            get {
                return ResourceManager.GetString("cFiderNEK", resourceCulture);
            }
        }
        
        public static string cFiderOne1 {
            get {
                return ResourceManager.GetString("cFiderOne1", resourceCulture);
            }
        }
        
        public static string cFiderSummary {
            get {
                return ResourceManager.GetString("cFiderSummary", resourceCulture);
            }
        }
        
        public static string cFileImpNotFound {
            get {
                return ResourceManager.GetString("cFileImpNotFound", resourceCulture);
            }
        }
        
        public static string cFileName {
            get {
                return ResourceManager.GetString("cFileName", resourceCulture);
            }
        }
        
        public static string cFileSend {
            get {
                return ResourceManager.GetString("cFileSend", resourceCulture);
            }
        }
        
        public static string cFileSqlNotFound {
            get {
                return ResourceManager.GetString("cFileSqlNotFound", resourceCulture);
            }
        }
        
        public static string cFileUpDB {
            get {
                return ResourceManager.GetString("cFileUpDB", resourceCulture);
            }
        }
        
        public static string cFileUpNotFound {
            get {
                return ResourceManager.GetString("cFileUpNotFound", resourceCulture);
            }
        }
        
        public static string cFillMeterData {
            get {
                return ResourceManager.GetString("cFillMeterData", resourceCulture);
            }
        }
        
        public static string cFilter {
            get {
                return ResourceManager.GetString("cFilter", resourceCulture);
            }
        }
        
        public static string cFilterGr {
            get {
                return ResourceManager.GetString("cFilterGr", resourceCulture);
            }
        }
        
        public static string cFindOnlyUp {
            get {
                return ResourceManager.GetString("cFindOnlyUp", resourceCulture);
            }
        }
        
        public static string cFinished {
            get {
                return ResourceManager.GetString("cFinished", resourceCulture);
            }
        }
        
        public static string cFixChange {
            get {
                return ResourceManager.GetString("cFixChange", resourceCulture);
            }
        }
        
        public static string cFixMeterData {
            get {
                return ResourceManager.GetString("cFixMeterData", resourceCulture);
            }
        }
        
        public static string cForecast {
            get {
                return ResourceManager.GetString("cForecast", resourceCulture);
            }
        }
        
        public static string cForecastReq {
            get {
                return ResourceManager.GetString("cForecastReq", resourceCulture);
            }
        }
        
        public static string cFreq1 {
            get {
                return ResourceManager.GetString("cFreq1", resourceCulture);
            }
        }
        
        public static string cFreqUpdateTree {
            get {
                return ResourceManager.GetString("cFreqUpdateTree", resourceCulture);
            }
        }
        
        public static string cFull {
            get {
                return ResourceManager.GetString("cFull", resourceCulture);
            }
        }
        
        public static string cFullNo {
            get {
                return ResourceManager.GetString("cFullNo", resourceCulture);
            }
        }
        
        public static string cGetArchiveDataForDate {
            get {
                return ResourceManager.GetString("cGetArchiveDataForDate", resourceCulture);
            }
        }
        
        public static string cGetBalanceError {
            get {
                return ResourceManager.GetString("cGetBalanceError", resourceCulture);
            }
        }
        
        public static string cGetDataWith {
            get {
                return ResourceManager.GetString("cGetDataWith", resourceCulture);
            }
        }
        
        public static string cGetLogEventDataEmsError1 {
            get {
                return ResourceManager.GetString("cGetLogEventDataEmsError1", resourceCulture);
            }
        }
        
        public static string cGetLogEventDataEmsError2 {
            get {
                return ResourceManager.GetString("cGetLogEventDataEmsError2", resourceCulture);
            }
        }
        
        public static string cGetLogEventDataEmsError3 {
            get {
                return ResourceManager.GetString("cGetLogEventDataEmsError3", resourceCulture);
            }
        }
        
        public static string cGetRelayStateError {
            get {
                return ResourceManager.GetString("cGetRelayStateError", resourceCulture);
            }
        }
        
        public static string cGetTimeDataError {
            get {
                return ResourceManager.GetString("cGetTimeDataError", resourceCulture);
            }
        }
        
        public static string cGetTimeError {
            get {
                return ResourceManager.GetString("cGetTimeError", resourceCulture);
            }
        }
        
        public static string cGetTimeNoData {
            get {
                return ResourceManager.GetString("cGetTimeNoData", resourceCulture);
            }
        }
        
        public static string cGraphicsDateRequest {
            get {
                return ResourceManager.GetString("cGraphicsDateRequest", resourceCulture);
            }
        }
        
        public static string cGraphicsRequest {
            get {
                return ResourceManager.GetString("cGraphicsRequest", resourceCulture);
            }
        }
        
        public static string cGroup {
            get {
                return ResourceManager.GetString("cGroup", resourceCulture);
            }
        }
        
        public static string cGroupAcc {
            get {
                return ResourceManager.GetString("cGroupAcc", resourceCulture);
            }
        }
        
        public static string cHandshakeFail {
            get {
                return ResourceManager.GetString("cHandshakeFail", resourceCulture);
            }
        }
        
        public static string cHandshakeNikError {
            get {
                return ResourceManager.GetString("cHandshakeNikError", resourceCulture);
            }
        }
        
        public static string cHandshakeNoAnswer {
            get {
                return ResourceManager.GetString("cHandshakeNoAnswer", resourceCulture);
            }
        }
        
        public static string cHaspInfo {
            get {
                return ResourceManager.GetString("cHaspInfo", resourceCulture);
            }
        }
        
        public static string cHaspIP {
            get {
                return ResourceManager.GetString("cHaspIP", resourceCulture);
            }
        }
        
        public static string cHASPManag {
            get {
                return ResourceManager.GetString("cHASPManag", resourceCulture);
            }
        }
        
        public static string cHaspPort {
            get {
                return ResourceManager.GetString("cHaspPort", resourceCulture);
            }
        }
        
        public static string cHaspVerif {
            get {
                return ResourceManager.GetString("cHaspVerif", resourceCulture);
            }
        }
        
        public static string cHaspVerifFinish {
            get {
                return ResourceManager.GetString("cHaspVerifFinish", resourceCulture);
            }
        }
        
        public static string chbBackupAutologin {
            get {
                return ResourceManager.GetString("chbBackupAutologin", resourceCulture);
            }
        }
        
        public static string chbBackupMinimizeOnStart {
            get {
                return ResourceManager.GetString("chbBackupMinimizeOnStart", resourceCulture);
            }
        }
        
        public static string chbConvertToPDF {
            get {
                return ResourceManager.GetString("chbConvertToPDF", resourceCulture);
            }
        }
        
        public static string chbCurrent {
            get {
                return ResourceManager.GetString("chbCurrent", resourceCulture);
            }
        }
        
        public static string chbDisablePokazRecalc {
            get {
                return ResourceManager.GetString("chbDisablePokazRecalc", resourceCulture);
            }
        }
        
        public static string chbServAutomatic {
            get {
                return ResourceManager.GetString("chbServAutomatic", resourceCulture);
            }
        }
        
        public static string chbUseTemplateParser {
            get {
                return ResourceManager.GetString("chbUseTemplateParser", resourceCulture);
            }
        }
        
        public static string cIdentificationParamError {
            get {
                return ResourceManager.GetString("cIdentificationParamError", resourceCulture);
            }
        }
        
        public static string cIgnorOn {
            get {
                return ResourceManager.GetString("cIgnorOn", resourceCulture);
            }
        }
        
        public static string cImportFinish {
            get {
                return ResourceManager.GetString("cImportFinish", resourceCulture);
            }
        }
        
        public static string cImportRep {
            get {
                return ResourceManager.GetString("cImportRep", resourceCulture);
            }
        }
        
        public static string cImpTempl {
            get {
                return ResourceManager.GetString("cImpTempl", resourceCulture);
            }
        }
        
        public static string cInformation {
            get {
                return ResourceManager.GetString("cInformation", resourceCulture);
            }
        }
        
        public static string cInitConfigError {
            get {
                return ResourceManager.GetString("cInitConfigError", resourceCulture);
            }
        }
        
        public static string cInitMeterError {
            get {
                return ResourceManager.GetString("cInitMeterError", resourceCulture);
            }
        }
        
        public static string cInitModemError {
            get {
                return ResourceManager.GetString("cInitModemError", resourceCulture);
            }
        }
        
        public static string cInputTempl {
            get {
                return ResourceManager.GetString("cInputTempl", resourceCulture);
            }
        }
        
        public static string cIntervalTimeError {
            get {
                return ResourceManager.GetString("cIntervalTimeError", resourceCulture);
            }
        }
        
        public static string cInvertor {
            get {
                return ResourceManager.GetString("cInvertor", resourceCulture);
            }
        }
        
        public static string cIsFixedCalcData {
            get {
                return ResourceManager.GetString("cIsFixedCalcData", resourceCulture);
            }
        }
        
        public static string cIsVerif {
            get {
                return ResourceManager.GetString("cIsVerif", resourceCulture);
            }
        }
        
        public static string cJurnalDateRequest {
            get {
                return ResourceManager.GetString("cJurnalDateRequest", resourceCulture);
            }
        }
        
        public static string cJurnalReadOnceDaily {
            get {
                return ResourceManager.GetString("cJurnalReadOnceDaily", resourceCulture);
            }
        }
        
        public static string cJurnalSend {
            get {
                return ResourceManager.GetString("cJurnalSend", resourceCulture);
            }
        }
        
        public static string cKeyTechUntil {
            get {
                return ResourceManager.GetString("cKeyTechUntil", resourceCulture);
            }
        }
        
        public static string cKeyTemp2 {
            get {
                return ResourceManager.GetString("cKeyTemp2", resourceCulture);
            }
        }
        
        public static string cKeyTempUntil {
            get {
                return ResourceManager.GetString("cKeyTempUntil", resourceCulture);
            }
        }
        
        public static string cKodPoint {
            get {
                return ResourceManager.GetString("cKodPoint", resourceCulture);
            }
        }
        
        public static string cLeft {
            get {
                return ResourceManager.GetString("cLeft", resourceCulture);
            }
        }
        
        public static string cLetter1 {
            get {
                return ResourceManager.GetString("cLetter1", resourceCulture);
            }
        }
        
        public static string cLetter2 {
            get {
                return ResourceManager.GetString("cLetter2", resourceCulture);
            }
        }
        
        public static string cLimit {
            get {
                return ResourceManager.GetString("cLimit", resourceCulture);
            }
        }
        
        public static string cLine {
            get {
                return ResourceManager.GetString("cLine", resourceCulture);
            }
        }
        
        public static string cLinkClassError {
            get {
                return ResourceManager.GetString("cLinkClassError", resourceCulture);
            }
        }
        
        public static string cLinkError {
            get {
                return ResourceManager.GetString("cLinkError", resourceCulture);
            }
        }
        
        public static string cLinkNoLine {
            get {
                return ResourceManager.GetString("cLinkNoLine", resourceCulture);
            }
        }
        
        public static string cLinkNoMeter {
            get {
                return ResourceManager.GetString("cLinkNoMeter", resourceCulture);
            }
        }
        
        public static string cLinkNoMeterConnect {
            get {
                return ResourceManager.GetString("cLinkNoMeterConnect", resourceCulture);
            }
        }
        
        public static string cLinkNotSupported {
            get {
                return ResourceManager.GetString("cLinkNotSupported", resourceCulture);
            }
        }
        
        public static string cListParam {
            get {
                return ResourceManager.GetString("cListParam", resourceCulture);
            }
        }
        
        public static string cLoadAcrhiveError {
            get {
                return ResourceManager.GetString("cLoadAcrhiveError", resourceCulture);
            }
        }
        
        public static string cLoadConfig {
            get {
                return ResourceManager.GetString("cLoadConfig", resourceCulture);
            }
        }
        
        public static string cLoadCurrentError {
            get {
                return ResourceManager.GetString("cLoadCurrentError", resourceCulture);
            }
        }
        
        public static string cLoadEnergyParamError {
            get {
                return ResourceManager.GetString("cLoadEnergyParamError", resourceCulture);
            }
        }
        
        public static string cLoadProfileDataError {
            get {
                return ResourceManager.GetString("cLoadProfileDataError", resourceCulture);
            }
        }
        
        public static string cLoadProfileDataFrom {
            get {
                return ResourceManager.GetString("cLoadProfileDataFrom", resourceCulture);
            }
        }
        
        public static string cLogFileNotAccess {
            get {
                return ResourceManager.GetString("cLogFileNotAccess", resourceCulture);
            }
        }
        
        public static string cLogicalNumRequest {
            get {
                return ResourceManager.GetString("cLogicalNumRequest", resourceCulture);
            }
        }
        
        public static string cLongPacketError {
            get {
                return ResourceManager.GetString("cLongPacketError", resourceCulture);
            }
        }
        
        public static string cMain {
            get {
                return ResourceManager.GetString("cMain", resourceCulture);
            }
        }
        
        public static string cMainFormOpen {
            get {
                return ResourceManager.GetString("cMainFormOpen", resourceCulture);
            }
        }
        
        public static string cMainSchemes {
            get {
                return ResourceManager.GetString("cMainSchemes", resourceCulture);
            }
        }
        
        public static string cMaket {
            get {
                return ResourceManager.GetString("cMaket", resourceCulture);
            }
        }
        
        public static string cMakets {
            get {
                return ResourceManager.GetString("cMakets", resourceCulture);
            }
        }
        
        public static string cManualR {
            get {
                return ResourceManager.GetString("cManualR", resourceCulture);
            }
        }
        
        public static string cMasterStantion {
            get {
                return ResourceManager.GetString("cMasterStantion", resourceCulture);
            }
        }
        
        public static string cMaxCl {
            get {
                return ResourceManager.GetString("cMaxCl", resourceCulture);
            }
        }
        
        public static string cmdMeterCloseConnect {
            get {
                return ResourceManager.GetString("cmdMeterCloseConnect", resourceCulture);
            }
        }
        
        public static string cMeasurer {
            get {
                return ResourceManager.GetString("cMeasurer", resourceCulture);
            }
        }
        
        public static string cMessage {
            get {
                return ResourceManager.GetString("cMessage", resourceCulture);
            }
        }
        
        public static string cMetAddSucs {
            get {
                return ResourceManager.GetString("cMetAddSucs", resourceCulture);
            }
        }
        
        public static string cMeter {
            get {
                return ResourceManager.GetString("cMeter", resourceCulture);
            }
        }
        
        public static string cMeterExist {
            get {
                return ResourceManager.GetString("cMeterExist", resourceCulture);
            }
        }
        
        public static string cMeterExist2 {
            get {
                return ResourceManager.GetString("cMeterExist2", resourceCulture);
            }
        }
        
        public static string cMeterFixedDate {
            get {
                return ResourceManager.GetString("cMeterFixedDate", resourceCulture);
            }
        }
        
        public static string cMeterGrSend {
            get {
                return ResourceManager.GetString("cMeterGrSend", resourceCulture);
            }
        }
        
        public static string cMeterHrSend {
            get {
                return ResourceManager.GetString("cMeterHrSend", resourceCulture);
            }
        }
        
        public static string cMeterIdSend {
            get {
                return ResourceManager.GetString("cMeterIdSend", resourceCulture);
            }
        }
        
        public static string cMeterInfo {
            get {
                return ResourceManager.GetString("cMeterInfo", resourceCulture);
            }
        }
        
        public static string cMeterInfoEMP {
            get {
                return ResourceManager.GetString("cMeterInfoEMP", resourceCulture);
            }
        }
        
        public static string cMeterIntervalNotDefined {
            get {
                return ResourceManager.GetString("cMeterIntervalNotDefined", resourceCulture);
            }
        }
        
        public static string cMeterJurnalSend {
            get {
                return ResourceManager.GetString("cMeterJurnalSend", resourceCulture);
            }
        }
        
        public static string cMeterLinkTo {
            get {
                return ResourceManager.GetString("cMeterLinkTo", resourceCulture);
            }
        }
        
        public static string cMeterNoAnswer {
            get {
                return ResourceManager.GetString("cMeterNoAnswer", resourceCulture);
            }
        }
        
        public static string cMeterNoAnswer2 {
            get {
                return ResourceManager.GetString("cMeterNoAnswer2", resourceCulture);
            }
        }
        
        public static string cMeterNoProfile {
            get {
                return ResourceManager.GetString("cMeterNoProfile", resourceCulture);
            }
        }
        
        public static string cMeterNotFoundAC {
            get {
                return ResourceManager.GetString("cMeterNotFoundAC", resourceCulture);
            }
        }
        
        public static string cMeterNotFoundEi {
            get {
                return ResourceManager.GetString("cMeterNotFoundEi", resourceCulture);
            }
        }
        
        public static string cMeterNotFoundIntera {
            get {
                return ResourceManager.GetString("cMeterNotFoundIntera", resourceCulture);
            }
        }
        
        public static string cMeterPGrDaySend {
            get {
                return ResourceManager.GetString("cMeterPGrDaySend", resourceCulture);
            }
        }
        
        public static string cMeterReadingsSend {
            get {
                return ResourceManager.GetString("cMeterReadingsSend", resourceCulture);
            }
        }
        
        public static string cMeterRequest {
            get {
                return ResourceManager.GetString("cMeterRequest", resourceCulture);
            }
        }
        
        public static string cMeterSerial {
            get {
                return ResourceManager.GetString("cMeterSerial", resourceCulture);
            }
        }
        
        public static string cMeterSerialNotDefined {
            get {
                return ResourceManager.GetString("cMeterSerialNotDefined", resourceCulture);
            }
        }
        
        public static string cMeterSyncError {
            get {
                return ResourceManager.GetString("cMeterSyncError", resourceCulture);
            }
        }
        
        public static string cMeterSyncErrorNIK {
            get {
                return ResourceManager.GetString("cMeterSyncErrorNIK", resourceCulture);
            }
        }
        
        public static string cMeterTimeSend {
            get {
                return ResourceManager.GetString("cMeterTimeSend", resourceCulture);
            }
        }
        
        public static string cMeterTypeNotDefined {
            get {
                return ResourceManager.GetString("cMeterTypeNotDefined", resourceCulture);
            }
        }
        
        public static string cMeterUpdate {
            get {
                return ResourceManager.GetString("cMeterUpdate", resourceCulture);
            }
        }
        
        public static string cMeterVersion {
            get {
                return ResourceManager.GetString("cMeterVersion", resourceCulture);
            }
        }
        
        public static string cmGBMsg {
            get {
                return ResourceManager.GetString("cmGBMsg", resourceCulture);
            }
        }
        
        public static string cMidletError {
            get {
                return ResourceManager.GetString("cMidletError", resourceCulture);
            }
        }
        
        public static string cMinVersBDRep {
            get {
                return ResourceManager.GetString("cMinVersBDRep", resourceCulture);
            }
        }
        
        public static string cMistTP {
            get {
                return ResourceManager.GetString("cMistTP", resourceCulture);
            }
        }
        
        public static string cMistU {
            get {
                return ResourceManager.GetString("cMistU", resourceCulture);
            }
        }
        
        public static string cmMaketLeader {
            get {
                return ResourceManager.GetString("cmMaketLeader", resourceCulture);
            }
        }
        
        public static string cModemCloseError {
            get {
                return ResourceManager.GetString("cModemCloseError", resourceCulture);
            }
        }
        
        public static string cModemCommunicationErrorInit {
            get {
                return ResourceManager.GetString("cModemCommunicationErrorInit", resourceCulture);
            }
        }
        
        public static string cModemCommutationError {
            get {
                return ResourceManager.GetString("cModemCommutationError", resourceCulture);
            }
        }
        
        public static string cModemCommutationErrorInit {
            get {
                return ResourceManager.GetString("cModemCommutationErrorInit", resourceCulture);
            }
        }
        
        public static string cModemConnection {
            get {
                return ResourceManager.GetString("cModemConnection", resourceCulture);
            }
        }
        
        public static string cModemError {
            get {
                return ResourceManager.GetString("cModemError", resourceCulture);
            }
        }
        
        public static string cModemErrorATE0V1 {
            get {
                return ResourceManager.GetString("cModemErrorATE0V1", resourceCulture);
            }
        }
        
        public static string cModemInitError {
            get {
                return ResourceManager.GetString("cModemInitError", resourceCulture);
            }
        }
        
        public static string cModemReboot {
            get {
                return ResourceManager.GetString("cModemReboot", resourceCulture);
            }
        }
        
        public static string cModemRebootError {
            get {
                return ResourceManager.GetString("cModemRebootError", resourceCulture);
            }
        }
        
        public static string cMoveFider {
            get {
                return ResourceManager.GetString("cMoveFider", resourceCulture);
            }
        }
        
        public static string cMoveNode {
            get {
                return ResourceManager.GetString("cMoveNode", resourceCulture);
            }
        }
        
        public static string cmTabESign {
            get {
                return ResourceManager.GetString("cmTabESign", resourceCulture);
            }
        }
        
        public static string cmTabMsg {
            get {
                return ResourceManager.GetString("cmTabMsg", resourceCulture);
            }
        }
        
        public static string cMultimDateRequest {
            get {
                return ResourceManager.GetString("cMultimDateRequest", resourceCulture);
            }
        }
        
        public static string cMultimRequest {
            get {
                return ResourceManager.GetString("cMultimRequest", resourceCulture);
            }
        }
        
        public static string cMultimSend {
            get {
                return ResourceManager.GetString("cMultimSend", resourceCulture);
            }
        }
        
        public static string cName {
            get {
                return ResourceManager.GetString("cName", resourceCulture);
            }
        }
        
        public static string cNameObj {
            get {
                return ResourceManager.GetString("cNameObj", resourceCulture);
            }
        }
        
        public static string cNetHaspConnectError {
            get {
                return ResourceManager.GetString("cNetHaspConnectError", resourceCulture);
            }
        }
        
        public static string cNewLog {
            get {
                return ResourceManager.GetString("cNewLog", resourceCulture);
            }
        }
        
        public static string cNoCallWill1 {
            get {
                return ResourceManager.GetString("cNoCallWill1", resourceCulture);
            }
        }
        
        public static string cNoChooseTempl {
            get {
                return ResourceManager.GetString("cNoChooseTempl", resourceCulture);
            }
        }
        
        public static string cNoData {
            get {
                return ResourceManager.GetString("cNoData", resourceCulture);
            }
        }
        
        public static string cNoDataCommand {
            get {
                return ResourceManager.GetString("cNoDataCommand", resourceCulture);
            }
        }
        
        public static string cNoDataFor {
            get {
                return ResourceManager.GetString("cNoDataFor", resourceCulture);
            }
        }
        
        public static string cNodeParamJournal {
            get {
                return ResourceManager.GetString("cNodeParamJournal", resourceCulture);
            }
        }
        
        public static string cNodes {
            get {
                return ResourceManager.GetString("cNodes", resourceCulture);
            }
        }
        
        public static string cNoError {
            get {
                return ResourceManager.GetString("cNoError", resourceCulture);
            }
        }
        
        public static string cNoIP {
            get {
                return ResourceManager.GetString("cNoIP", resourceCulture);
            }
        }
        
        public static string cNoKeyServer {
            get {
                return ResourceManager.GetString("cNoKeyServer", resourceCulture);
            }
        }
        
        public static string cNoProfileInMeter {
            get {
                return ResourceManager.GetString("cNoProfileInMeter", resourceCulture);
            }
        }
        
        public static string cNormalAnswer {
            get {
                return ResourceManager.GetString("cNormalAnswer", resourceCulture);
            }
        }
        
        public static string cNoSelect {
            get {
                return ResourceManager.GetString("cNoSelect", resourceCulture);
            }
        }
        
        public static string cNoSerial {
            get {
                return ResourceManager.GetString("cNoSerial", resourceCulture);
            }
        }
        
        public static string cNoState {
            get {
                return ResourceManager.GetString("cNoState", resourceCulture);
            }
        }
        
        public static string cNotDef {
            get {
                return ResourceManager.GetString("cNotDef", resourceCulture);
            }
        }
        
        public static string cNotFoundGr {
            get {
                return ResourceManager.GetString("cNotFoundGr", resourceCulture);
            }
        }
        
        public static string cNotFoundPP {
            get {
                return ResourceManager.GetString("cNotFoundPP", resourceCulture);
            }
        }
        
        public static string cNotFullDataError {
            get {
                return ResourceManager.GetString("cNotFullDataError", resourceCulture);
            }
        }
        
        public static string cNotPresent {
            get {
                return ResourceManager.GetString("cNotPresent", resourceCulture);
            }
        }
        
        public static string cNotRun {
            get {
                return ResourceManager.GetString("cNotRun", resourceCulture);
            }
        }
        
        public static string cNotSupported {
            get {
                return ResourceManager.GetString("cNotSupported", resourceCulture);
            }
        }
        
        public static string cNotSupportedOrRejected {
            get {
                return ResourceManager.GetString("cNotSupportedOrRejected", resourceCulture);
            }
        }
        
        public static string cNoYearInLog {
            get {
                return ResourceManager.GetString("cNoYearInLog", resourceCulture);
            }
        }
        
        public static string cNumber {
            get {
                return ResourceManager.GetString("cNumber", resourceCulture);
            }
        }
        
        public static string cObject {
            get {
                return ResourceManager.GetString("cObject", resourceCulture);
            }
        }
        
        public static string cObjects {
            get {
                return ResourceManager.GetString("cObjects", resourceCulture);
            }
        }
        
        public static string cObjects1 {
            get {
                return ResourceManager.GetString("cObjects1", resourceCulture);
            }
        }
        
        public static string cObjPath {
            get {
                return ResourceManager.GetString("cObjPath", resourceCulture);
            }
        }
        
        public static string cOff {
            get {
                return ResourceManager.GetString("cOff", resourceCulture);
            }
        }
        
        public static string cOff1 {
            get {
                return ResourceManager.GetString("cOff1", resourceCulture);
            }
        }
        
        public static string cOk {
            get {
                return ResourceManager.GetString("cOk", resourceCulture);
            }
        }
        
        public static string cOkConnect {
            get {
                return ResourceManager.GetString("cOkConnect", resourceCulture);
            }
        }
        
        public static string colChange {
            get {
                return ResourceManager.GetString("colChange", resourceCulture);
            }
        }
        
        public static string colCodeMaket {
            get {
                return ResourceManager.GetString("colCodeMaket", resourceCulture);
            }
        }
        
        public static string colComplet {
            get {
                return ResourceManager.GetString("colComplet", resourceCulture);
            }
        }
        
        public static string colConsClass {
            get {
                return ResourceManager.GetString("colConsClass", resourceCulture);
            }
        }
        
        public static string colFile {
            get {
                return ResourceManager.GetString("colFile", resourceCulture);
            }
        }
        
        public static string colManager {
            get {
                return ResourceManager.GetString("colManager", resourceCulture);
            }
        }
        
        public static string colNum {
            get {
                return ResourceManager.GetString("colNum", resourceCulture);
            }
        }
        
        public static string colScriptDescr {
            get {
                return ResourceManager.GetString("colScriptDescr", resourceCulture);
            }
        }
        
        public static string colScriptType {
            get {
                return ResourceManager.GetString("colScriptType", resourceCulture);
            }
        }
        
        public static string colTrans {
            get {
                return ResourceManager.GetString("colTrans", resourceCulture);
            }
        }
        
        public static string colTypeShow {
            get {
                return ResourceManager.GetString("colTypeShow", resourceCulture);
            }
        }
        
        public static string cOn {
            get {
                return ResourceManager.GetString("cOn", resourceCulture);
            }
        }
        
        public static string cOn1 {
            get {
                return ResourceManager.GetString("cOn1", resourceCulture);
            }
        }
        
        public static string cOpened {
            get {
                return ResourceManager.GetString("cOpened", resourceCulture);
            }
        }
        
        public static string cOpenError {
            get {
                return ResourceManager.GetString("cOpenError", resourceCulture);
            }
        }
        
        public static string cOpening {
            get {
                return ResourceManager.GetString("cOpening", resourceCulture);
            }
        }
        
        public static string cOpenScript {
            get {
                return ResourceManager.GetString("cOpenScript", resourceCulture);
            }
        }
        
        public static string cOperationComplete {
            get {
                return ResourceManager.GetString("cOperationComplete", resourceCulture);
            }
        }
        
        public static string cOperationUnavailable {
            get {
                return ResourceManager.GetString("cOperationUnavailable", resourceCulture);
            }
        }
        
        public static string cOverall {
            get {
                return ResourceManager.GetString("cOverall", resourceCulture);
            }
        }
        
        public static string cParam {
            get {
                return ResourceManager.GetString("cParam", resourceCulture);
            }
        }
        
        public static string cParamReadError {
            get {
                return ResourceManager.GetString("cParamReadError", resourceCulture);
            }
        }
        
        public static string cParamSend {
            get {
                return ResourceManager.GetString("cParamSend", resourceCulture);
            }
        }
        
        public static string cParamTree {
            get {
                return ResourceManager.GetString("cParamTree", resourceCulture);
            }
        }
        
        public static string cPassw {
            get {
                return ResourceManager.GetString("cPassw", resourceCulture);
            }
        }
        
        public static string cPasswordNotAccepted {
            get {
                return ResourceManager.GetString("cPasswordNotAccepted", resourceCulture);
            }
        }
        
        public static string cPath {
            get {
                return ResourceManager.GetString("cPath", resourceCulture);
            }
        }
        
        public static string cPeriodFromTo {
            get {
                return ResourceManager.GetString("cPeriodFromTo", resourceCulture);
            }
        }
        
        public static string cPingErr {
            get {
                return ResourceManager.GetString("cPingErr", resourceCulture);
            }
        }
        
        public static string cPoint {
            get {
                return ResourceManager.GetString("cPoint", resourceCulture);
            }
        }
        
        public static string cPoint1 {
            get {
                return ResourceManager.GetString("cPoint1", resourceCulture);
            }
        }
        
        public static string cPointForEventNotFound {
            get {
                return ResourceManager.GetString("cPointForEventNotFound", resourceCulture);
            }
        }
        
        public static string cPointNotFound {
            get {
                return ResourceManager.GetString("cPointNotFound", resourceCulture);
            }
        }
        
        public static string cPower {
            get {
                return ResourceManager.GetString("cPower", resourceCulture);
            }
        }
        
        public static string cPPPError {
            get {
                return ResourceManager.GetString("cPPPError", resourceCulture);
            }
        }
        
        public static string cProcessingMeterData {
            get {
                return ResourceManager.GetString("cProcessingMeterData", resourceCulture);
            }
        }
        
        public static string cProtocol {
            get {
                return ResourceManager.GetString("cProtocol", resourceCulture);
            }
        }
        
        public static string cQPReadError {
            get {
                return ResourceManager.GetString("cQPReadError", resourceCulture);
            }
        }
        
        public static string cQualityRequest {
            get {
                return ResourceManager.GetString("cQualityRequest", resourceCulture);
            }
        }
        
        public static string cQuestion {
            get {
                return ResourceManager.GetString("cQuestion", resourceCulture);
            }
        }
        
        public static string cRAMError {
            get {
                return ResourceManager.GetString("cRAMError", resourceCulture);
            }
        }
        
        public static string cReadArchiveError {
            get {
                return ResourceManager.GetString("cReadArchiveError", resourceCulture);
            }
        }
        
        public static string cReadChannelError {
            get {
                return ResourceManager.GetString("cReadChannelError", resourceCulture);
            }
        }
        
        public static string cReadClassError {
            get {
                return ResourceManager.GetString("cReadClassError", resourceCulture);
            }
        }
        
        public static string cReadComercialError {
            get {
                return ResourceManager.GetString("cReadComercialError", resourceCulture);
            }
        }
        
        public static string cReadConfigError {
            get {
                return ResourceManager.GetString("cReadConfigError", resourceCulture);
            }
        }
        
        public static string cReadDailyProfileFor {
            get {
                return ResourceManager.GetString("cReadDailyProfileFor", resourceCulture);
            }
        }
        
        public static string cReadDailyProfiles {
            get {
                return ResourceManager.GetString("cReadDailyProfiles", resourceCulture);
            }
        }
        
        public static string cReadDataError {
            get {
                return ResourceManager.GetString("cReadDataError", resourceCulture);
            }
        }
        
        public static string cReadDateError {
            get {
                return ResourceManager.GetString("cReadDateError", resourceCulture);
            }
        }
        
        public static string cReadDateTimeError {
            get {
                return ResourceManager.GetString("cReadDateTimeError", resourceCulture);
            }
        }
        
        public static string cReadDateTimeError2 {
            get {
                return ResourceManager.GetString("cReadDateTimeError2", resourceCulture);
            }
        }
        
        public static string cReadError {
            get {
                return ResourceManager.GetString("cReadError", resourceCulture);
            }
        }
        
        public static string cReadError2 {
            get {
                return ResourceManager.GetString("cReadError2", resourceCulture);
            }
        }
        
        public static string cReadEventError {
            get {
                return ResourceManager.GetString("cReadEventError", resourceCulture);
            }
        }
        
        public static string cReadEventsError {
            get {
                return ResourceManager.GetString("cReadEventsError", resourceCulture);
            }
        }
        
        public static string cReadEventsError00D0 {
            get {
                return ResourceManager.GetString("cReadEventsError00D0", resourceCulture);
            }
        }
        
        public static string cReadGrError {
            get {
                return ResourceManager.GetString("cReadGrError", resourceCulture);
            }
        }
        
        public static string cReadNotNeeded {
            get {
                return ResourceManager.GetString("cReadNotNeeded", resourceCulture);
            }
        }
        
        public static string cReadP2Error {
            get {
                return ResourceManager.GetString("cReadP2Error", resourceCulture);
            }
        }
        
        public static string cReadP4Error {
            get {
                return ResourceManager.GetString("cReadP4Error", resourceCulture);
            }
        }
        
        public static string cReadParam {
            get {
                return ResourceManager.GetString("cReadParam", resourceCulture);
            }
        }
        
        public static string cReadProfileConfigError {
            get {
                return ResourceManager.GetString("cReadProfileConfigError", resourceCulture);
            }
        }
        
        public static string cReadProfileError {
            get {
                return ResourceManager.GetString("cReadProfileError", resourceCulture);
            }
        }
        
        public static string cReadSerialError {
            get {
                return ResourceManager.GetString("cReadSerialError", resourceCulture);
            }
        }
        
        public static string cReadTimeError {
            get {
                return ResourceManager.GetString("cReadTimeError", resourceCulture);
            }
        }
        
        public static string cReadTimeoutError {
            get {
                return ResourceManager.GetString("cReadTimeoutError", resourceCulture);
            }
        }
        
        public static string cRealCompensationMeterData {
            get {
                return ResourceManager.GetString("cRealCompensationMeterData", resourceCulture);
            }
        }
        
        public static string cReception {
            get {
                return ResourceManager.GetString("cReception", resourceCulture);
            }
        }
        
        public static string cRegAddr {
            get {
                return ResourceManager.GetString("cRegAddr", resourceCulture);
            }
        }
        
        public static string cReminder {
            get {
                return ResourceManager.GetString("cReminder", resourceCulture);
            }
        }
        
        public static string cRemovNode {
            get {
                return ResourceManager.GetString("cRemovNode", resourceCulture);
            }
        }
        
        public static string cRemovParam {
            get {
                return ResourceManager.GetString("cRemovParam", resourceCulture);
            }
        }
        
        public static string cRemovTempl {
            get {
                return ResourceManager.GetString("cRemovTempl", resourceCulture);
            }
        }
        
        public static string cReportRootNode {
            get {
                return ResourceManager.GetString("cReportRootNode", resourceCulture);
            }
        }
        
        public static string cReportSingle {
            get {
                return ResourceManager.GetString("cReportSingle", resourceCulture);
            }
        }
        
        public static string cReqAuto {
            get {
                return ResourceManager.GetString("cReqAuto", resourceCulture);
            }
        }
        
        public static string cReqStop {
            get {
                return ResourceManager.GetString("cReqStop", resourceCulture);
            }
        }
        
        public static string cRequest {
            get {
                return ResourceManager.GetString("cRequest", resourceCulture);
            }
        }
        
        public static string cRequestedTypeNotSupported {
            get {
                return ResourceManager.GetString("cRequestedTypeNotSupported", resourceCulture);
            }
        }
        
        public static string cRequestEnd {
            get {
                return ResourceManager.GetString("cRequestEnd", resourceCulture);
            }
        }
        
        public static string cRequestListIsEmpty {
            get {
                return ResourceManager.GetString("cRequestListIsEmpty", resourceCulture);
            }
        }
        
        public static string cRequestPointError {
            get {
                return ResourceManager.GetString("cRequestPointError", resourceCulture);
            }
        }
        
        public static string cReserveKey {
            get {
                return ResourceManager.GetString("cReserveKey", resourceCulture);
            }
        }
        
        public static string cRestore {
            get {
                return ResourceManager.GetString("cRestore", resourceCulture);
            }
        }
        
        public static string cReturn {
            get {
                return ResourceManager.GetString("cReturn", resourceCulture);
            }
        }
        
        public static string cRight {
            get {
                return ResourceManager.GetString("cRight", resourceCulture);
            }
        }
        
        public static string cRightsError {
            get {
                return ResourceManager.GetString("cRightsError", resourceCulture);
            }
        }
        
        public static string cROMError {
            get {
                return ResourceManager.GetString("cROMError", resourceCulture);
            }
        }
        
        public static string cRun {
            get {
                return ResourceManager.GetString("cRun", resourceCulture);
            }
        }
        
        public static string cSaveSelect1 {
            get {
                return ResourceManager.GetString("cSaveSelect1", resourceCulture);
            }
        }
        
        public static string cSaveTempl {
            get {
                return ResourceManager.GetString("cSaveTempl", resourceCulture);
            }
        }
        
        public static string cSchemeElement {
            get {
                return ResourceManager.GetString("cSchemeElement", resourceCulture);
            }
        }
        
        public static string cScriptErrorAdd {
            get {
                return ResourceManager.GetString("cScriptErrorAdd", resourceCulture);
            }
        }
        
        public static string cScriptErrorEdit {
            get {
                return ResourceManager.GetString("cScriptErrorEdit", resourceCulture);
            }
        }
        
        public static string cScriptErrorMailChb {
            get {
                return ResourceManager.GetString("cScriptErrorMailChb", resourceCulture);
            }
        }
        
        public static string cScriptErrorMailSettings {
            get {
                return ResourceManager.GetString("cScriptErrorMailSettings", resourceCulture);
            }
        }
        
        public static string cScriptErrorPriorityHigh {
            get {
                return ResourceManager.GetString("cScriptErrorPriorityHigh", resourceCulture);
            }
        }
        
        public static string cScriptErrorPriorityLow {
            get {
                return ResourceManager.GetString("cScriptErrorPriorityLow", resourceCulture);
            }
        }
        
        public static string cScriptErrorPriorityMiddle {
            get {
                return ResourceManager.GetString("cScriptErrorPriorityMiddle", resourceCulture);
            }
        }
        
        public static string cScriptErrorSMSChb {
            get {
                return ResourceManager.GetString("cScriptErrorSMSChb", resourceCulture);
            }
        }
        
        public static string cScriptErrorSMSSettings {
            get {
                return ResourceManager.GetString("cScriptErrorSMSSettings", resourceCulture);
            }
        }
        
        public static string cScripts {
            get {
                return ResourceManager.GetString("cScripts", resourceCulture);
            }
        }
        
        public static string cSeasonTo {
            get {
                return ResourceManager.GetString("cSeasonTo", resourceCulture);
            }
        }
        
        public static string cSec {
            get {
                return ResourceManager.GetString("cSec", resourceCulture);
            }
        }
        
        public static string cSecond {
            get {
                return ResourceManager.GetString("cSecond", resourceCulture);
            }
        }
        
        public static string cSector {
            get {
                return ResourceManager.GetString("cSector", resourceCulture);
            }
        }
        
        public static string cSegmentFileSend {
            get {
                return ResourceManager.GetString("cSegmentFileSend", resourceCulture);
            }
        }
        
        public static string cSelRepExport {
            get {
                return ResourceManager.GetString("cSelRepExport", resourceCulture);
            }
        }
        
        public static string cSelTempl {
            get {
                return ResourceManager.GetString("cSelTempl", resourceCulture);
            }
        }
        
        public static string cSendWhenSilent {
            get {
                return ResourceManager.GetString("cSendWhenSilent", resourceCulture);
            }
        }
        
        public static string cSerialAbsent {
            get {
                return ResourceManager.GetString("cSerialAbsent", resourceCulture);
            }
        }
        
        public static string cServDB {
            get {
                return ResourceManager.GetString("cServDB", resourceCulture);
            }
        }
        
        public static string cServer {
            get {
                return ResourceManager.GetString("cServer", resourceCulture);
            }
        }
        
        public static string cService {
            get {
                return ResourceManager.GetString("cService", resourceCulture);
            }
        }
        
        public static string cServVerifOK {
            get {
                return ResourceManager.GetString("cServVerifOK", resourceCulture);
            }
        }
        
        public static string cSetMaket {
            get {
                return ResourceManager.GetString("cSetMaket", resourceCulture);
            }
        }
        
        public static string cSetOfDate {
            get {
                return ResourceManager.GetString("cSetOfDate", resourceCulture);
            }
        }
        
        public static string cSetRelayStateError {
            get {
                return ResourceManager.GetString("cSetRelayStateError", resourceCulture);
            }
        }
        
        public static string cShortPacketError {
            get {
                return ResourceManager.GetString("cShortPacketError", resourceCulture);
            }
        }
        
        public static string cShowParam {
            get {
                return ResourceManager.GetString("cShowParam", resourceCulture);
            }
        }
        
        public static string cSign {
            get {
                return ResourceManager.GetString("cSign", resourceCulture);
            }
        }
        
        public static string cSignDisable {
            get {
                return ResourceManager.GetString("cSignDisable", resourceCulture);
            }
        }
        
        public static string cSignFirstLimit {
            get {
                return ResourceManager.GetString("cSignFirstLimit", resourceCulture);
            }
        }
        
        public static string cSignUpdate {
            get {
                return ResourceManager.GetString("cSignUpdate", resourceCulture);
            }
        }
        
        public static string cSilentTimeout {
            get {
                return ResourceManager.GetString("cSilentTimeout", resourceCulture);
            }
        }
        
        public static string cSimOperatorError {
            get {
                return ResourceManager.GetString("cSimOperatorError", resourceCulture);
            }
        }
        
        public static string cSlaveStation {
            get {
                return ResourceManager.GetString("cSlaveStation", resourceCulture);
            }
        }
        
        public static string cSNExistError {
            get {
                return ResourceManager.GetString("cSNExistError", resourceCulture);
            }
        }
        
        public static string cSoundFile {
            get {
                return ResourceManager.GetString("cSoundFile", resourceCulture);
            }
        }
        
        public static string cSqlExecError {
            get {
                return ResourceManager.GetString("cSqlExecError", resourceCulture);
            }
        }
        
        public static string cStart {
            get {
                return ResourceManager.GetString("cStart", resourceCulture);
            }
        }
        
        public static string cStartSqlDB {
            get {
                return ResourceManager.GetString("cStartSqlDB", resourceCulture);
            }
        }
        
        public static string cStartUpDB {
            get {
                return ResourceManager.GetString("cStartUpDB", resourceCulture);
            }
        }
        
        public static string cStartUpDB2 {
            get {
                return ResourceManager.GetString("cStartUpDB2", resourceCulture);
            }
        }
        
        public static string cStartVersForUp {
            get {
                return ResourceManager.GetString("cStartVersForUp", resourceCulture);
            }
        }
        
        public static string cStateChange {
            get {
                return ResourceManager.GetString("cStateChange", resourceCulture);
            }
        }
        
        public static string cStrFilter {
            get {
                return ResourceManager.GetString("cStrFilter", resourceCulture);
            }
        }
        
        public static string cStrFilterMore {
            get {
                return ResourceManager.GetString("cStrFilterMore", resourceCulture);
            }
        }
        
        public static string cStringSend {
            get {
                return ResourceManager.GetString("cStringSend", resourceCulture);
            }
        }
        
        public static string cStrNameFileTempl {
            get {
                return ResourceManager.GetString("cStrNameFileTempl", resourceCulture);
            }
        }
        
        public static string cSubject {
            get {
                return ResourceManager.GetString("cSubject", resourceCulture);
            }
        }
        
        public static string cSumAll {
            get {
                return ResourceManager.GetString("cSumAll", resourceCulture);
            }
        }
        
        public static string cSwitch {
            get {
                return ResourceManager.GetString("cSwitch", resourceCulture);
            }
        }
        
        public static string cSwVerionRequest {
            get {
                return ResourceManager.GetString("cSwVerionRequest", resourceCulture);
            }
        }
        
        public static string cSyncError {
            get {
                return ResourceManager.GetString("cSyncError", resourceCulture);
            }
        }
        
        public static string cSyncError2 {
            get {
                return ResourceManager.GetString("cSyncError2", resourceCulture);
            }
        }
        
        public static string cSyncSend {
            get {
                return ResourceManager.GetString("cSyncSend", resourceCulture);
            }
        }
        
        public static string cSyncSuccess {
            get {
                return ResourceManager.GetString("cSyncSuccess", resourceCulture);
            }
        }
        
        public static string cSyncTimeError {
            get {
                return ResourceManager.GetString("cSyncTimeError", resourceCulture);
            }
        }
        
        public static string cSyncWrongData {
            get {
                return ResourceManager.GetString("cSyncWrongData", resourceCulture);
            }
        }
        
        public static string cSyncWrongPass {
            get {
                return ResourceManager.GetString("cSyncWrongPass", resourceCulture);
            }
        }
        
        public static string cSysUser {
            get {
                return ResourceManager.GetString("cSysUser", resourceCulture);
            }
        }
        
        public static string cTabPageLog {
            get {
                return ResourceManager.GetString("cTabPageLog", resourceCulture);
            }
        }
        
        public static string cTarA {
            get {
                return ResourceManager.GetString("cTarA", resourceCulture);
            }
        }
        
        public static string cTarB {
            get {
                return ResourceManager.GetString("cTarB", resourceCulture);
            }
        }
        
        public static string cTarBase {
            get {
                return ResourceManager.GetString("cTarBase", resourceCulture);
            }
        }
        
        public static string cTarC {
            get {
                return ResourceManager.GetString("cTarC", resourceCulture);
            }
        }
        
        public static string cTC65Error {
            get {
                return ResourceManager.GetString("cTC65Error", resourceCulture);
            }
        }
        
        public static string cTcpClient {
            get {
                return ResourceManager.GetString("cTcpClient", resourceCulture);
            }
        }
        
        public static string cTcpServer {
            get {
                return ResourceManager.GetString("cTcpServer", resourceCulture);
            }
        }
        
        public static string cTemplates {
            get {
                return ResourceManager.GetString("cTemplates", resourceCulture);
            }
        }
        
        public static string cTemplPath {
            get {
                return ResourceManager.GetString("cTemplPath", resourceCulture);
            }
        }
        
        public static string cTestKey {
            get {
                return ResourceManager.GetString("cTestKey", resourceCulture);
            }
        }
        
        public static string cTestNetworkDate {
            get {
                return ResourceManager.GetString("cTestNetworkDate", resourceCulture);
            }
        }
        
        public static string cText {
            get {
                return ResourceManager.GetString("cText", resourceCulture);
            }
        }
        
        public static string cTmpBytKey {
            get {
                return ResourceManager.GetString("cTmpBytKey", resourceCulture);
            }
        }
        
        public static string cTmpReserveKey {
            get {
                return ResourceManager.GetString("cTmpReserveKey", resourceCulture);
            }
        }
        
        public static string cTmpTestKey {
            get {
                return ResourceManager.GetString("cTmpTestKey", resourceCulture);
            }
        }
        
        public static string cTmpVedomKey {
            get {
                return ResourceManager.GetString("cTmpVedomKey", resourceCulture);
            }
        }
        
        public static string cTop {
            get {
                return ResourceManager.GetString("cTop", resourceCulture);
            }
        }
        
        public static string cTOUcount {
            get {
                return ResourceManager.GetString("cTOUcount", resourceCulture);
            }
        }
        
        public static string cTraffic {
            get {
                return ResourceManager.GetString("cTraffic", resourceCulture);
            }
        }
        
        public static string cTUSend {
            get {
                return ResourceManager.GetString("cTUSend", resourceCulture);
            }
        }
        
        public static string cTypeDB {
            get {
                return ResourceManager.GetString("cTypeDB", resourceCulture);
            }
        }
        
        public static string cTypeElement {
            get {
                return ResourceManager.GetString("cTypeElement", resourceCulture);
            }
        }
        
        public static string cTypeGroup {
            get {
                return ResourceManager.GetString("cTypeGroup", resourceCulture);
            }
        }
        
        public static string cUDPClient {
            get {
                return ResourceManager.GetString("cUDPClient", resourceCulture);
            }
        }
        
        public static string cUDPServer {
            get {
                return ResourceManager.GetString("cUDPServer", resourceCulture);
            }
        }
        
        public static string cUnknowElem {
            get {
                return ResourceManager.GetString("cUnknowElem", resourceCulture);
            }
        }
        
        public static string cUnknownAnswer {
            get {
                return ResourceManager.GetString("cUnknownAnswer", resourceCulture);
            }
        }
        
        public static string cUnknownError {
            get {
                return ResourceManager.GetString("cUnknownError", resourceCulture);
            }
        }
        
        public static string cUnknownRequest {
            get {
                return ResourceManager.GetString("cUnknownRequest", resourceCulture);
            }
        }
        
        public static string cUnknownType {
            get {
                return ResourceManager.GetString("cUnknownType", resourceCulture);
            }
        }
        
        public static string cUpdateCompleteCorrect {
            get {
                return ResourceManager.GetString("cUpdateCompleteCorrect", resourceCulture);
            }
        }
        
        public static string cUpdateInProgress {
            get {
                return ResourceManager.GetString("cUpdateInProgress", resourceCulture);
            }
        }
        
        public static string cUpdateLogAutoUpdate {
            get {
                return ResourceManager.GetString("cUpdateLogAutoUpdate", resourceCulture);
            }
        }
        
        public static string cUpDBOK {
            get {
                return ResourceManager.GetString("cUpDBOK", resourceCulture);
            }
        }
        
        public static string cUseIP {
            get {
                return ResourceManager.GetString("cUseIP", resourceCulture);
            }
        }
        
        public static string cUsePoint {
            get {
                return ResourceManager.GetString("cUsePoint", resourceCulture);
            }
        }
        
        public static string cUser {
            get {
                return ResourceManager.GetString("cUser", resourceCulture);
            }
        }
        
        public static string cUseReserve {
            get {
                return ResourceManager.GetString("cUseReserve", resourceCulture);
            }
        }
        
        public static string cUserIdent {
            get {
                return ResourceManager.GetString("cUserIdent", resourceCulture);
            }
        }
        
        public static string cUSPD {
            get {
                return ResourceManager.GetString("cUSPD", resourceCulture);
            }
        }
        
        public static string cValue {
            get {
                return ResourceManager.GetString("cValue", resourceCulture);
            }
        }
        
        public static string cValue2Send {
            get {
                return ResourceManager.GetString("cValue2Send", resourceCulture);
            }
        }
        
        public static string cValueDateSend {
            get {
                return ResourceManager.GetString("cValueDateSend", resourceCulture);
            }
        }
        
        public static string cValueSend {
            get {
                return ResourceManager.GetString("cValueSend", resourceCulture);
            }
        }
        
        public static string cVedomKey {
            get {
                return ResourceManager.GetString("cVedomKey", resourceCulture);
            }
        }
        
        public static string cVers2 {
            get {
                return ResourceManager.GetString("cVers2", resourceCulture);
            }
        }
        
        public static string cVersionRequest {
            get {
                return ResourceManager.GetString("cVersionRequest", resourceCulture);
            }
        }
        
        public static string cVersServ {
            get {
                return ResourceManager.GetString("cVersServ", resourceCulture);
            }
        }
        
        public static string cVocDoc {
            get {
                return ResourceManager.GetString("cVocDoc", resourceCulture);
            }
        }
        
        public static string cVocGrParam {
            get {
                return ResourceManager.GetString("cVocGrParam", resourceCulture);
            }
        }
        
        public static string cVocGrRep {
            get {
                return ResourceManager.GetString("cVocGrRep", resourceCulture);
            }
        }
        
        public static string cVocParam {
            get {
                return ResourceManager.GetString("cVocParam", resourceCulture);
            }
        }
        
        public static string cVocUserGr {
            get {
                return ResourceManager.GetString("cVocUserGr", resourceCulture);
            }
        }
        
        public static string cVolume {
            get {
                return ResourceManager.GetString("cVolume", resourceCulture);
            }
        }
        
        public static string cWaitBeforeReconect {
            get {
                return ResourceManager.GetString("cWaitBeforeReconect", resourceCulture);
            }
        }
        
        public static string cWarnDoubleDir {
            get {
                return ResourceManager.GetString("cWarnDoubleDir", resourceCulture);
            }
        }
        
        public static string cWarning {
            get {
                return ResourceManager.GetString("cWarning", resourceCulture);
            }
        }
        
        public static string cWarnMaketDefaultMask {
            get {
                return ResourceManager.GetString("cWarnMaketDefaultMask", resourceCulture);
            }
        }
        
        public static string cWarnMet {
            get {
                return ResourceManager.GetString("cWarnMet", resourceCulture);
            }
        }
        
        public static string cWarnMetaSimb {
            get {
                return ResourceManager.GetString("cWarnMetaSimb", resourceCulture);
            }
        }
        
        public static string cWarnMetaSimb2 {
            get {
                return ResourceManager.GetString("cWarnMetaSimb2", resourceCulture);
            }
        }
        
        public static string cWarnNumberMask {
            get {
                return ResourceManager.GetString("cWarnNumberMask", resourceCulture);
            }
        }
        
        public static string cWarnNumberMask2 {
            get {
                return ResourceManager.GetString("cWarnNumberMask2", resourceCulture);
            }
        }
        
        public static string cWatnUPPDOff {
            get {
                return ResourceManager.GetString("cWatnUPPDOff", resourceCulture);
            }
        }
        
        public static string cWatnUPPDOff2 {
            get {
                return ResourceManager.GetString("cWatnUPPDOff2", resourceCulture);
            }
        }
        
        public static string cWawFile {
            get {
                return ResourceManager.GetString("cWawFile", resourceCulture);
            }
        }
        
        public static string cWawSelect {
            get {
                return ResourceManager.GetString("cWawSelect", resourceCulture);
            }
        }
        
        public static string cWeatherReq {
            get {
                return ResourceManager.GetString("cWeatherReq", resourceCulture);
            }
        }
        
        public static string cWidthSelection {
            get {
                return ResourceManager.GetString("cWidthSelection", resourceCulture);
            }
        }
        
        public static string cWithoutSector {
            get {
                return ResourceManager.GetString("cWithoutSector", resourceCulture);
            }
        }
        
        public static string cWorkFile {
            get {
                return ResourceManager.GetString("cWorkFile", resourceCulture);
            }
        }
        
        public static string cWorkKey {
            get {
                return ResourceManager.GetString("cWorkKey", resourceCulture);
            }
        }
        
        public static string cWriteDbError {
            get {
                return ResourceManager.GetString("cWriteDbError", resourceCulture);
            }
        }
        
        public static string cWriteMeterData {
            get {
                return ResourceManager.GetString("cWriteMeterData", resourceCulture);
            }
        }
        
        public static string cWriteParamError {
            get {
                return ResourceManager.GetString("cWriteParamError", resourceCulture);
            }
        }
        
        public static string cWrongAnswer {
            get {
                return ResourceManager.GetString("cWrongAnswer", resourceCulture);
            }
        }
        
        public static string cWrongAttributeIdPorts {
            get {
                return ResourceManager.GetString("cWrongAttributeIdPorts", resourceCulture);
            }
        }
        
        public static string cWrongConfiguration {
            get {
                return ResourceManager.GetString("cWrongConfiguration", resourceCulture);
            }
        }
        
        public static string cWrongCrc {
            get {
                return ResourceManager.GetString("cWrongCrc", resourceCulture);
            }
        }
        
        public static string cWrongCrcLink {
            get {
                return ResourceManager.GetString("cWrongCrcLink", resourceCulture);
            }
        }
        
        public static string cWrongCrcRepeat {
            get {
                return ResourceManager.GetString("cWrongCrcRepeat", resourceCulture);
            }
        }
        
        public static string cWrongInterval {
            get {
                return ResourceManager.GetString("cWrongInterval", resourceCulture);
            }
        }
        
        public static string cWrongInterval2 {
            get {
                return ResourceManager.GetString("cWrongInterval2", resourceCulture);
            }
        }
        
        public static string cWrongIntervalInRequest {
            get {
                return ResourceManager.GetString("cWrongIntervalInRequest", resourceCulture);
            }
        }
        
        public static string cWrongIterval {
            get {
                return ResourceManager.GetString("cWrongIterval", resourceCulture);
            }
        }
        
        public static string cWrongPassword {
            get {
                return ResourceManager.GetString("cWrongPassword", resourceCulture);
            }
        }
        
        public static string cWrongUserCode {
            get {
                return ResourceManager.GetString("cWrongUserCode", resourceCulture);
            }
        }
        
        public static string cYear0 {
            get {
                return ResourceManager.GetString("cYear0", resourceCulture);
            }
        }
        
        public static string cYear2 {
            get {
                return ResourceManager.GetString("cYear2", resourceCulture);
            }
        }
        
        public static string cZeroBytesError {
            get {
                return ResourceManager.GetString("cZeroBytesError", resourceCulture);
            }
        }
        
        public static string cCompensationDataNotFull {
            get {
                return ResourceManager.GetString("cCompensationDataNotFull", resourceCulture);
            }
        }
        
        public static string cCompensationMeterData {
            get {
                return ResourceManager.GetString("cCompensationMeterData", resourceCulture);
            }
        }
        
        public static string dmCantConnect {
            get {
                return ResourceManager.GetString("dmCantConnect", resourceCulture);
            }
        }
        
        public static string dmConnectLost {
            get {
                return ResourceManager.GetString("dmConnectLost", resourceCulture);
            }
        }
        
        public static string dmDGr30Error {
            get {
                return ResourceManager.GetString("dmDGr30Error", resourceCulture);
            }
        }
        
        public static string dmNoDBConnecting {
            get {
                return ResourceManager.GetString("dmNoDBConnecting", resourceCulture);
            }
        }
        
        public static string dmNoExecSQL {
            get {
                return ResourceManager.GetString("dmNoExecSQL", resourceCulture);
            }
        }
        
        public static string dmSQLNotFound {
            get {
                return ResourceManager.GetString("dmSQLNotFound", resourceCulture);
            }
        }
        
        public static string dtAutoreadLast {
            get {
                return ResourceManager.GetString("dtAutoreadLast", resourceCulture);
            }
        }
        
        public static string ecScheme {
            get {
                return ResourceManager.GetString("ecScheme", resourceCulture);
            }
        }
        
        public static string eCurrentValues {
            get {
                return ResourceManager.GetString("eCurrentValues", resourceCulture);
            }
        }
        
        public static string eEventsJournals {
            get {
                return ResourceManager.GetString("eEventsJournals", resourceCulture);
            }
        }
        
        public static string eGetRelay {
            get {
                return ResourceManager.GetString("eGetRelay", resourceCulture);
            }
        }
        
        public static string eGetThreshold {
            get {
                return ResourceManager.GetString("eGetThreshold", resourceCulture);
            }
        }
        
        public static string eMeterUpdateEx {
            get {
                return ResourceManager.GetString("eMeterUpdateEx", resourceCulture);
            }
        }
        
        public static string errAddDataShow {
            get {
                return ResourceManager.GetString("errAddDataShow", resourceCulture);
            }
        }
        
        public static string errAllDataExists {
            get {
                return ResourceManager.GetString("errAllDataExists", resourceCulture);
            }
        }
        
        public static string errArc {
            get {
                return ResourceManager.GetString("errArc", resourceCulture);
            }
        }
        
        public static string errArcRecAdd {
            get {
                return ResourceManager.GetString("errArcRecAdd", resourceCulture);
            }
        }
        
        public static string errArcRecSave {
            get {
                return ResourceManager.GetString("errArcRecSave", resourceCulture);
            }
        }
        
        public static string errChangeDir {
            get {
                return ResourceManager.GetString("errChangeDir", resourceCulture);
            }
        }
        
        public static string errChannelNotFound {
            get {
                return ResourceManager.GetString("errChannelNotFound", resourceCulture);
            }
        }
        
        public static string errCleanCache {
            get {
                return ResourceManager.GetString("errCleanCache", resourceCulture);
            }
        }
        
        public static string errCompanyCodeMustBeNumber {
            get {
                return ResourceManager.GetString("errCompanyCodeMustBeNumber", resourceCulture);
            }
        }
        
        public static string errConsoleCatalog {
            get {
                return ResourceManager.GetString("errConsoleCatalog", resourceCulture);
            }
        }
        
        public static string errControlDateNotFound {
            get {
                return ResourceManager.GetString("errControlDateNotFound", resourceCulture);
            }
        }
        
        public static string errCSVBillNotFound {
            get {
                return ResourceManager.GetString("errCSVBillNotFound", resourceCulture);
            }
        }
        
        public static string errCSVCantFindCompanyWithAcc {
            get {
                return ResourceManager.GetString("errCSVCantFindCompanyWithAcc", resourceCulture);
            }
        }
        
        public static string errCSVCantParseDate {
            get {
                return ResourceManager.GetString("errCSVCantParseDate", resourceCulture);
            }
        }
        
        public static string errCSVCantParseSum {
            get {
                return ResourceManager.GetString("errCSVCantParseSum", resourceCulture);
            }
        }
        
        public static string errCSVCantParseTime {
            get {
                return ResourceManager.GetString("errCSVCantParseTime", resourceCulture);
            }
        }
        
        public static string errCSVCompanyNotFound {
            get {
                return ResourceManager.GetString("errCSVCompanyNotFound", resourceCulture);
            }
        }
        
        public static string errCSVDuplicatePayment {
            get {
                return ResourceManager.GetString("errCSVDuplicatePayment", resourceCulture);
            }
        }
        
        public static string errCSVFormatNotSet {
            get {
                return ResourceManager.GetString("errCSVFormatNotSet", resourceCulture);
            }
        }
        
        public static string errCSVNotAllColumnsSet {
            get {
                return ResourceManager.GetString("errCSVNotAllColumnsSet", resourceCulture);
            }
        }
        
        public static string errCSVWrongMonthIndexFormat {
            get {
                return ResourceManager.GetString("errCSVWrongMonthIndexFormat", resourceCulture);
            }
        }
        
        public static string errDataMaket {
            get {
                return ResourceManager.GetString("errDataMaket", resourceCulture);
            }
        }
        
        public static string errDataMaket2 {
            get {
                return ResourceManager.GetString("errDataMaket2", resourceCulture);
            }
        }
        
        public static string errDataNullFider {
            get {
                return ResourceManager.GetString("errDataNullFider", resourceCulture);
            }
        }
        
        public static string errDelDataShow {
            get {
                return ResourceManager.GetString("errDelDataShow", resourceCulture);
            }
        }
        
        public static string errDSNotFound {
            get {
                return ResourceManager.GetString("errDSNotFound", resourceCulture);
            }
        }
        
        public static string errEmail {
            get {
                return ResourceManager.GetString("errEmail", resourceCulture);
            }
        }
        
        public static string errEmail1 {
            get {
                return ResourceManager.GetString("errEmail1", resourceCulture);
            }
        }
        
        public static string errEmailTema {
            get {
                return ResourceManager.GetString("errEmailTema", resourceCulture);
            }
        }
        
        public static string errEmailText {
            get {
                return ResourceManager.GetString("errEmailText", resourceCulture);
            }
        }
        
        public static string errFiderNoMetter {
            get {
                return ResourceManager.GetString("errFiderNoMetter", resourceCulture);
            }
        }
        
        public static string errFiderNotExist {
            get {
                return ResourceManager.GetString("errFiderNotExist", resourceCulture);
            }
        }
        
        public static string errFillNotFound {
            get {
                return ResourceManager.GetString("errFillNotFound", resourceCulture);
            }
        }
        
        public static string errFillPrognosisNotFound {
            get {
                return ResourceManager.GetString("errFillPrognosisNotFound", resourceCulture);
            }
        }
        
        public static string errFormAdress {
            get {
                return ResourceManager.GetString("errFormAdress", resourceCulture);
            }
        }
        
        public static string errFormatFile {
            get {
                return ResourceManager.GetString("errFormatFile", resourceCulture);
            }
        }
        
        public static string errFTPadress {
            get {
                return ResourceManager.GetString("errFTPadress", resourceCulture);
            }
        }
        
        public static string errHostName {
            get {
                return ResourceManager.GetString("errHostName", resourceCulture);
            }
        }
        
        public static string errIncomingMaketDataIntegration {
            get {
                return ResourceManager.GetString("errIncomingMaketDataIntegration", resourceCulture);
            }
        }
        
        public static string errIPMConvert {
            get {
                return ResourceManager.GetString("errIPMConvert", resourceCulture);
            }
        }
        
        public static string errIPMDir {
            get {
                return ResourceManager.GetString("errIPMDir", resourceCulture);
            }
        }
        
        public static string errIPMDubleFider {
            get {
                return ResourceManager.GetString("errIPMDubleFider", resourceCulture);
            }
        }
        
        public static string errIPMEmptyString {
            get {
                return ResourceManager.GetString("errIPMEmptyString", resourceCulture);
            }
        }
        
        public static string errIPMFider {
            get {
                return ResourceManager.GetString("errIPMFider", resourceCulture);
            }
        }
        
        public static string errIPMFiderWrong {
            get {
                return ResourceManager.GetString("errIPMFiderWrong", resourceCulture);
            }
        }
        
        public static string errIPMFillField {
            get {
                return ResourceManager.GetString("errIPMFillField", resourceCulture);
            }
        }
        
        public static string errIPMHaveMetter {
            get {
                return ResourceManager.GetString("errIPMHaveMetter", resourceCulture);
            }
        }
        
        public static string errIPMIndex {
            get {
                return ResourceManager.GetString("errIPMIndex", resourceCulture);
            }
        }
        
        public static string errIPMIndex2 {
            get {
                return ResourceManager.GetString("errIPMIndex2", resourceCulture);
            }
        }
        
        public static string errIPMIndex3 {
            get {
                return ResourceManager.GetString("errIPMIndex3", resourceCulture);
            }
        }
        
        public static string errIPMLoadData {
            get {
                return ResourceManager.GetString("errIPMLoadData", resourceCulture);
            }
        }
        
        public static string errIPMMetter {
            get {
                return ResourceManager.GetString("errIPMMetter", resourceCulture);
            }
        }
        
        public static string errIPMNoFiders {
            get {
                return ResourceManager.GetString("errIPMNoFiders", resourceCulture);
            }
        }
        
        public static string errIPMTypeWrong {
            get {
                return ResourceManager.GetString("errIPMTypeWrong", resourceCulture);
            }
        }
        
        public static string errKoefNotFound {
            get {
                return ResourceManager.GetString("errKoefNotFound", resourceCulture);
            }
        }
        
        public static string errLDAPAuthent {
            get {
                return ResourceManager.GetString("errLDAPAuthent", resourceCulture);
            }
        }
        
        public static string errManyRecords {
            get {
                return ResourceManager.GetString("errManyRecords", resourceCulture);
            }
        }
        
        public static string errMeterNotFaund {
            get {
                return ResourceManager.GetString("errMeterNotFaund", resourceCulture);
            }
        }
        
        public static string errMoveFile {
            get {
                return ResourceManager.GetString("errMoveFile", resourceCulture);
            }
        }
        
        public static string errMoveFile2 {
            get {
                return ResourceManager.GetString("errMoveFile2", resourceCulture);
            }
        }
        
        public static string errNoDataForFill {
            get {
                return ResourceManager.GetString("errNoDataForFill", resourceCulture);
            }
        }
        
        public static string errNoDataForPrognosis {
            get {
                return ResourceManager.GetString("errNoDataForPrognosis", resourceCulture);
            }
        }
        
        public static string errNoDateStartFill {
            get {
                return ResourceManager.GetString("errNoDateStartFill", resourceCulture);
            }
        }
        
        public static string errNoElement {
            get {
                return ResourceManager.GetString("errNoElement", resourceCulture);
            }
        }
        
        public static string errNoNeedFill1 {
            get {
                return ResourceManager.GetString("errNoNeedFill1", resourceCulture);
            }
        }
        
        public static string errNoNeedFill2 {
            get {
                return ResourceManager.GetString("errNoNeedFill2", resourceCulture);
            }
        }
        
        public static string errNoSpecifiedPoint {
            get {
                return ResourceManager.GetString("errNoSpecifiedPoint", resourceCulture);
            }
        }
        
        public static string errNothingSelect {
            get {
                return ResourceManager.GetString("errNothingSelect", resourceCulture);
            }
        }
        
        public static string errNoTypeElement {
            get {
                return ResourceManager.GetString("errNoTypeElement", resourceCulture);
            }
        }
        
        public static string errPreperData {
            get {
                return ResourceManager.GetString("errPreperData", resourceCulture);
            }
        }
        
        public static string errProcessArc {
            get {
                return ResourceManager.GetString("errProcessArc", resourceCulture);
            }
        }
        
        public static string errProcessBadData {
            get {
                return ResourceManager.GetString("errProcessBadData", resourceCulture);
            }
        }
        
        public static string errProcessBody {
            get {
                return ResourceManager.GetString("errProcessBody", resourceCulture);
            }
        }
        
        public static string errProcessControlSum {
            get {
                return ResourceManager.GetString("errProcessControlSum", resourceCulture);
            }
        }
        
        public static string errProcessControlSum1 {
            get {
                return ResourceManager.GetString("errProcessControlSum1", resourceCulture);
            }
        }
        
        public static string errProcessCreateMaket {
            get {
                return ResourceManager.GetString("errProcessCreateMaket", resourceCulture);
            }
        }
        
        public static string errProcessCreateMaket2 {
            get {
                return ResourceManager.GetString("errProcessCreateMaket2", resourceCulture);
            }
        }
        
        public static string errProcessDate {
            get {
                return ResourceManager.GetString("errProcessDate", resourceCulture);
            }
        }
        
        public static string errProcessDate1 {
            get {
                return ResourceManager.GetString("errProcessDate1", resourceCulture);
            }
        }
        
        public static string errProcessDate2 {
            get {
                return ResourceManager.GetString("errProcessDate2", resourceCulture);
            }
        }
        
        public static string errProcessEDRPOU {
            get {
                return ResourceManager.GetString("errProcessEDRPOU", resourceCulture);
            }
        }
        
        public static string errProcessEDRPOU1 {
            get {
                return ResourceManager.GetString("errProcessEDRPOU1", resourceCulture);
            }
        }
        
        public static string errProcessErrData {
            get {
                return ResourceManager.GetString("errProcessErrData", resourceCulture);
            }
        }
        
        public static string errProcessGetData {
            get {
                return ResourceManager.GetString("errProcessGetData", resourceCulture);
            }
        }
        
        public static string errProcessID {
            get {
                return ResourceManager.GetString("errProcessID", resourceCulture);
            }
        }
        
        public static string errProcessLengthStr {
            get {
                return ResourceManager.GetString("errProcessLengthStr", resourceCulture);
            }
        }
        
        public static string errProcessMaket {
            get {
                return ResourceManager.GetString("errProcessMaket", resourceCulture);
            }
        }
        
        public static string errProcessMaketName {
            get {
                return ResourceManager.GetString("errProcessMaketName", resourceCulture);
            }
        }
        
        public static string errProcessNotFullData {
            get {
                return ResourceManager.GetString("errProcessNotFullData", resourceCulture);
            }
        }
        
        public static string errProcessNotImplem {
            get {
                return ResourceManager.GetString("errProcessNotImplem", resourceCulture);
            }
        }
        
        public static string errProcessNullVal {
            get {
                return ResourceManager.GetString("errProcessNullVal", resourceCulture);
            }
        }
        
        public static string errProcessSerNum {
            get {
                return ResourceManager.GetString("errProcessSerNum", resourceCulture);
            }
        }
        
        public static string errProcessShablon {
            get {
                return ResourceManager.GetString("errProcessShablon", resourceCulture);
            }
        }
        
        public static string errProcessTransportDir {
            get {
                return ResourceManager.GetString("errProcessTransportDir", resourceCulture);
            }
        }
        
        public static string errProcessUnknownStr {
            get {
                return ResourceManager.GetString("errProcessUnknownStr", resourceCulture);
            }
        }
        
        public static string errReadFile {
            get {
                return ResourceManager.GetString("errReadFile", resourceCulture);
            }
        }
        
        public static string errSaveData {
            get {
                return ResourceManager.GetString("errSaveData", resourceCulture);
            }
        }
        
        public static string errSaveFiderParam {
            get {
                return ResourceManager.GetString("errSaveFiderParam", resourceCulture);
            }
        }
        
        public static string errSelElement {
            get {
                return ResourceManager.GetString("errSelElement", resourceCulture);
            }
        }
        
        public static string errSetMask {
            get {
                return ResourceManager.GetString("errSetMask", resourceCulture);
            }
        }
        
        public static string errStep {
            get {
                return ResourceManager.GetString("errStep", resourceCulture);
            }
        }
        
        public static string errVersionsAreNotEqualsToCompanyCode {
            get {
                return ResourceManager.GetString("errVersionsAreNotEqualsToCompanyCode", resourceCulture);
            }
        }
        
        public static string errWorkConnectModule {
            get {
                return ResourceManager.GetString("errWorkConnectModule", resourceCulture);
            }
        }
        
        public static string errWrongColumnsNumber {
            get {
                return ResourceManager.GetString("errWrongColumnsNumber", resourceCulture);
            }
        }
        
        public static string eSetRelay {
            get {
                return ResourceManager.GetString("eSetRelay", resourceCulture);
            }
        }
        
        public static string eSetThreshold {
            get {
                return ResourceManager.GetString("eSetThreshold", resourceCulture);
            }
        }
        
        public static string eTaskState1 {
            get {
                return ResourceManager.GetString("eTaskState1", resourceCulture);
            }
        }
        
        public static string eTaskState2 {
            get {
                return ResourceManager.GetString("eTaskState2", resourceCulture);
            }
        }
        
        public static string eTaskState3 {
            get {
                return ResourceManager.GetString("eTaskState3", resourceCulture);
            }
        }
        
        public static string eTaskState4 {
            get {
                return ResourceManager.GetString("eTaskState4", resourceCulture);
            }
        }
        
        public static string eTaskState5 {
            get {
                return ResourceManager.GetString("eTaskState5", resourceCulture);
            }
        }
        
        public static string exDMisnull {
            get {
                return ResourceManager.GetString("exDMisnull", resourceCulture);
            }
        }
        
        public static string fActive {
            get {
                return ResourceManager.GetString("fActive", resourceCulture);
            }
        }
        
        public static string fActiveAbb {
            get {
                return ResourceManager.GetString("fActiveAbb", resourceCulture);
            }
        }
        
        public static string fDenom {
            get {
                return ResourceManager.GetString("fDenom", resourceCulture);
            }
        }
        
        public static string fDescr {
            get {
                return ResourceManager.GetString("fDescr", resourceCulture);
            }
        }
        
        public static string fName {
            get {
                return ResourceManager.GetString("fName", resourceCulture);
            }
        }
        
        public static string frmBalansMeter {
            get {
                return ResourceManager.GetString("frmBalansMeter", resourceCulture);
            }
        }
        
        public static string from5to30daysAgo {
            get {
                return ResourceManager.GetString("from5to30daysAgo", resourceCulture);
            }
        }
        
        public static string fScript {
            get {
                return ResourceManager.GetString("fScript", resourceCulture);
            }
        }
        
        public static string fType {
            get {
                return ResourceManager.GetString("fType", resourceCulture);
            }
        }
        
        public static string grbMaketMaking {
            get {
                return ResourceManager.GetString("grbMaketMaking", resourceCulture);
            }
        }
        
        public static string grbNodes {
            get {
                return ResourceManager.GetString("grbNodes", resourceCulture);
            }
        }
        
        public static string grIn {
            get {
                return ResourceManager.GetString("grIn", resourceCulture);
            }
        }
        
        public static string grOut {
            get {
                return ResourceManager.GetString("grOut", resourceCulture);
            }
        }
        
        public static string grpActiv1 {
            get {
                return ResourceManager.GetString("grpActiv1", resourceCulture);
            }
        }
        
        public static string grpActiv2 {
            get {
                return ResourceManager.GetString("grpActiv2", resourceCulture);
            }
        }
        
        public static string grpRecip {
            get {
                return ResourceManager.GetString("grpRecip", resourceCulture);
            }
        }
        
        public static string grpStrEnd {
            get {
                return ResourceManager.GetString("grpStrEnd", resourceCulture);
            }
        }
        
        public static string grpUnits {
            get {
                return ResourceManager.GetString("grpUnits", resourceCulture);
            }
        }
        
        public static string hgPlatforms {
            get {
                return ResourceManager.GetString("hgPlatforms", resourceCulture);
            }
        }
        
        public static string ImportParam {
            get {
                return ResourceManager.GetString("ImportParam", resourceCulture);
            }
        }
        
        public static string ImportParamNoMeter {
            get {
                return ResourceManager.GetString("ImportParamNoMeter", resourceCulture);
            }
        }
        
        public static string ImportParamNoNode {
            get {
                return ResourceManager.GetString("ImportParamNoNode", resourceCulture);
            }
        }
        
        public static string ImportParamNoParam {
            get {
                return ResourceManager.GetString("ImportParamNoParam", resourceCulture);
            }
        }
        
        public static string ImpotParamNoSerial {
            get {
                return ResourceManager.GetString("ImpotParamNoSerial", resourceCulture);
            }
        }
        
        public static string infoDataMet {
            get {
                return ResourceManager.GetString("infoDataMet", resourceCulture);
            }
        }
        
        public static string infoNoDataCalc {
            get {
                return ResourceManager.GetString("infoNoDataCalc", resourceCulture);
            }
        }
        
        public static string infoNoDataMet {
            get {
                return ResourceManager.GetString("infoNoDataMet", resourceCulture);
            }
        }
        
        public static string isDelAllDataMet {
            get {
                return ResourceManager.GetString("isDelAllDataMet", resourceCulture);
            }
        }
        
        public static string isDelTransport {
            get {
                return ResourceManager.GetString("isDelTransport", resourceCulture);
            }
        }
        
        public static string isRunMaket {
            get {
                return ResourceManager.GetString("isRunMaket", resourceCulture);
            }
        }
        
        public static string isSaveAnyway {
            get {
                return ResourceManager.GetString("isSaveAnyway", resourceCulture);
            }
        }
        
        public static string itOnlyLoss {
            get {
                return ResourceManager.GetString("itOnlyLoss", resourceCulture);
            }
        }
        
        public static string itRound1 {
            get {
                return ResourceManager.GetString("itRound1", resourceCulture);
            }
        }
        
        public static string itRoundDay {
            get {
                return ResourceManager.GetString("itRoundDay", resourceCulture);
            }
        }
        
        public static string itRoundInt {
            get {
                return ResourceManager.GetString("itRoundInt", resourceCulture);
            }
        }
        
        public static string itRoundInvert {
            get {
                return ResourceManager.GetString("itRoundInvert", resourceCulture);
            }
        }
        
        public static string itRoundLess {
            get {
                return ResourceManager.GetString("itRoundLess", resourceCulture);
            }
        }
        
        public static string itRoundLess2 {
            get {
                return ResourceManager.GetString("itRoundLess2", resourceCulture);
            }
        }
        
        public static string itRoundTransf {
            get {
                return ResourceManager.GetString("itRoundTransf", resourceCulture);
            }
        }
        
        public static string itRoundTransf2 {
            get {
                return ResourceManager.GetString("itRoundTransf2", resourceCulture);
            }
        }
        
        public static string itWithLoss {
            get {
                return ResourceManager.GetString("itWithLoss", resourceCulture);
            }
        }
        
        public static string itWithoutLoss {
            get {
                return ResourceManager.GetString("itWithoutLoss", resourceCulture);
            }
        }
        
        public static string kVt {
            get {
                return ResourceManager.GetString("kVt", resourceCulture);
            }
        }
        
        public static string lbAnalysisRcodesAttention {
            get {
                return ResourceManager.GetString("lbAnalysisRcodesAttention", resourceCulture);
            }
        }
        
        public static string lbCalcC {
            get {
                return ResourceManager.GetString("lbCalcC", resourceCulture);
            }
        }
        
        public static string lbCalcD {
            get {
                return ResourceManager.GetString("lbCalcD", resourceCulture);
            }
        }
        
        public static string lbCalcMode {
            get {
                return ResourceManager.GetString("lbCalcMode", resourceCulture);
            }
        }
        
        public static string lbDifferent {
            get {
                return ResourceManager.GetString("lbDifferent", resourceCulture);
            }
        }
        
        public static string lbDocMode0 {
            get {
                return ResourceManager.GetString("lbDocMode0", resourceCulture);
            }
        }
        
        public static string lbDocMode1 {
            get {
                return ResourceManager.GetString("lbDocMode1", resourceCulture);
            }
        }
        
        public static string lbEtalonDir {
            get {
                return ResourceManager.GetString("lbEtalonDir", resourceCulture);
            }
        }
        
        public static string lbFullAll {
            get {
                return ResourceManager.GetString("lbFullAll", resourceCulture);
            }
        }
        
        public static string lbl30Min {
            get {
                return ResourceManager.GetString("lbl30Min", resourceCulture);
            }
        }
        
        public static string lbl30MinReport {
            get {
                return ResourceManager.GetString("lbl30MinReport", resourceCulture);
            }
        }
        
        public static string lblAdd {
            get {
                return ResourceManager.GetString("lblAdd", resourceCulture);
            }
        }
        
        public static string lblAllChannels {
            get {
                return ResourceManager.GetString("lblAllChannels", resourceCulture);
            }
        }
        
        public static string lblAvans {
            get {
                return ResourceManager.GetString("lblAvans", resourceCulture);
            }
        }
        
        public static string lblAvans1 {
            get {
                return ResourceManager.GetString("lblAvans1", resourceCulture);
            }
        }
        
        public static string lblBackupDays {
            get {
                return ResourceManager.GetString("lblBackupDays", resourceCulture);
            }
        }
        
        public static string lblCanal {
            get {
                return ResourceManager.GetString("lblCanal", resourceCulture);
            }
        }
        
        public static string lblCanals {
            get {
                return ResourceManager.GetString("lblCanals", resourceCulture);
            }
        }
        
        public static string lblChooseAll {
            get {
                return ResourceManager.GetString("lblChooseAll", resourceCulture);
            }
        }
        
        public static string lblChosenDates {
            get {
                return ResourceManager.GetString("lblChosenDates", resourceCulture);
            }
        }
        
        public static string lblCodObj {
            get {
                return ResourceManager.GetString("lblCodObj", resourceCulture);
            }
        }
        
        public static string lblColon {
            get {
                return ResourceManager.GetString("lblColon", resourceCulture);
            }
        }
        
        public static string lblColorFider {
            get {
                return ResourceManager.GetString("lblColorFider", resourceCulture);
            }
        }
        
        public static string lblColorMeter {
            get {
                return ResourceManager.GetString("lblColorMeter", resourceCulture);
            }
        }
        
        public static string lblColorSwich {
            get {
                return ResourceManager.GetString("lblColorSwich", resourceCulture);
            }
        }
        
        public static string lblConsumptionDif {
            get {
                return ResourceManager.GetString("lblConsumptionDif", resourceCulture);
            }
        }
        
        public static string lblControlTar {
            get {
                return ResourceManager.GetString("lblControlTar", resourceCulture);
            }
        }
        
        public static string lblCostBal {
            get {
                return ResourceManager.GetString("lblCostBal", resourceCulture);
            }
        }
        
        public static string lblCounterSerial {
            get {
                return ResourceManager.GetString("lblCounterSerial", resourceCulture);
            }
        }
        
        public static string lblDate {
            get {
                return ResourceManager.GetString("lblDate", resourceCulture);
            }
        }
        
        public static string lblDateDay {
            get {
                return ResourceManager.GetString("lblDateDay", resourceCulture);
            }
        }
        
        public static string lblDateFrom {
            get {
                return ResourceManager.GetString("lblDateFrom", resourceCulture);
            }
        }
        
        public static string lblDateType {
            get {
                return ResourceManager.GetString("lblDateType", resourceCulture);
            }
        }
        
        public static string lblDecimal {
            get {
                return ResourceManager.GetString("lblDecimal", resourceCulture);
            }
        }
        
        public static string lblDefault {
            get {
                return ResourceManager.GetString("lblDefault", resourceCulture);
            }
        }
        
        public static string lblDelFrom {
            get {
                return ResourceManager.GetString("lblDelFrom", resourceCulture);
            }
        }
        
        public static string lblDelSelected {
            get {
                return ResourceManager.GetString("lblDelSelected", resourceCulture);
            }
        }
        
        public static string lblDepthDay {
            get {
                return ResourceManager.GetString("lblDepthDay", resourceCulture);
            }
        }
        
        public static string lblDescr {
            get {
                return ResourceManager.GetString("lblDescr", resourceCulture);
            }
        }
        
        public static string lblDescrEv {
            get {
                return ResourceManager.GetString("lblDescrEv", resourceCulture);
            }
        }
        
        public static string lblDescTempl {
            get {
                return ResourceManager.GetString("lblDescTempl", resourceCulture);
            }
        }
        
        public static string lblDirSaveRep {
            get {
                return ResourceManager.GetString("lblDirSaveRep", resourceCulture);
            }
        }
        
        public static string lblDogovor {
            get {
                return ResourceManager.GetString("lblDogovor", resourceCulture);
            }
        }
        
        public static string lblDogovorTempl {
            get {
                return ResourceManager.GetString("lblDogovorTempl", resourceCulture);
            }
        }
        
        public static string lblDr {
            get {
                return ResourceManager.GetString("lblDr", resourceCulture);
            }
        }
        
        public static string lblEmailParamDenom {
            get {
                return ResourceManager.GetString("lblEmailParamDenom", resourceCulture);
            }
        }
        
        public static string lblFiderNotUsed {
            get {
                return ResourceManager.GetString("lblFiderNotUsed", resourceCulture);
            }
        }
        
        public static string lblFind {
            get {
                return ResourceManager.GetString("lblFind", resourceCulture);
            }
        }
        
        public static string lblFixedDay {
            get {
                return ResourceManager.GetString("lblFixedDay", resourceCulture);
            }
        }
        
        public static string lblFont1 {
            get {
                return ResourceManager.GetString("lblFont1", resourceCulture);
            }
        }
        
        public static string lblForSetDates {
            get {
                return ResourceManager.GetString("lblForSetDates", resourceCulture);
            }
        }
        
        public static string lblFrom {
            get {
                return ResourceManager.GetString("lblFrom", resourceCulture);
            }
        }
        
        public static string lblGraph {
            get {
                return ResourceManager.GetString("lblGraph", resourceCulture);
            }
        }
        
        public static string lblGraphDay {
            get {
                return ResourceManager.GetString("lblGraphDay", resourceCulture);
            }
        }
        
        public static string lblGroupName {
            get {
                return ResourceManager.GetString("lblGroupName", resourceCulture);
            }
        }
        
        public static string lblGZA1 {
            get {
                return ResourceManager.GetString("lblGZA1", resourceCulture);
            }
        }
        
        public static string lblGZA2 {
            get {
                return ResourceManager.GetString("lblGZA2", resourceCulture);
            }
        }
        
        public static string lblGZB1 {
            get {
                return ResourceManager.GetString("lblGZB1", resourceCulture);
            }
        }
        
        public static string lblGZB2 {
            get {
                return ResourceManager.GetString("lblGZB2", resourceCulture);
            }
        }
        
        public static string lblHourReport {
            get {
                return ResourceManager.GetString("lblHourReport", resourceCulture);
            }
        }
        
        public static string lblIdentificator {
            get {
                return ResourceManager.GetString("lblIdentificator", resourceCulture);
            }
        }
        
        public static string lblInbodyEmailText {
            get {
                return ResourceManager.GetString("lblInbodyEmailText", resourceCulture);
            }
        }
        
        public static string lblInfoCopy {
            get {
                return ResourceManager.GetString("lblInfoCopy", resourceCulture);
            }
        }
        
        public static string lblLastServ {
            get {
                return ResourceManager.GetString("lblLastServ", resourceCulture);
            }
        }
        
        public static string lblLastUpdate {
            get {
                return ResourceManager.GetString("lblLastUpdate", resourceCulture);
            }
        }
        
        public static string lblLeft {
            get {
                return ResourceManager.GetString("lblLeft", resourceCulture);
            }
        }
        
        public static string lblLiability {
            get {
                return ResourceManager.GetString("lblLiability", resourceCulture);
            }
        }
        
        public static string lblLIC {
            get {
                return ResourceManager.GetString("lblLIC", resourceCulture);
            }
        }
        
        public static string lblLineTrans {
            get {
                return ResourceManager.GetString("lblLineTrans", resourceCulture);
            }
        }
        
        public static string lblLoadReport {
            get {
                return ResourceManager.GetString("lblLoadReport", resourceCulture);
            }
        }
        
        public static string lblMaketObj {
            get {
                return ResourceManager.GetString("lblMaketObj", resourceCulture);
            }
        }
        
        public static string lblManualRequest {
            get {
                return ResourceManager.GetString("lblManualRequest", resourceCulture);
            }
        }
        
        public static string lblMask {
            get {
                return ResourceManager.GetString("lblMask", resourceCulture);
            }
        }
        
        public static string lblMaskDate {
            get {
                return ResourceManager.GetString("lblMaskDate", resourceCulture);
            }
        }
        
        public static string lblMaskFile {
            get {
                return ResourceManager.GetString("lblMaskFile", resourceCulture);
            }
        }
        
        public static string lblMaskNum {
            get {
                return ResourceManager.GetString("lblMaskNum", resourceCulture);
            }
        }
        
        public static string lblMaximum {
            get {
                return ResourceManager.GetString("lblMaximum", resourceCulture);
            }
        }
        
        public static string lblMeterType {
            get {
                return ResourceManager.GetString("lblMeterType", resourceCulture);
            }
        }
        
        public static string lblMetrages {
            get {
                return ResourceManager.GetString("lblMetrages", resourceCulture);
            }
        }
        
        public static string lblMonthEnd {
            get {
                return ResourceManager.GetString("lblMonthEnd", resourceCulture);
            }
        }
        
        public static string lblMonthStart {
            get {
                return ResourceManager.GetString("lblMonthStart", resourceCulture);
            }
        }
        
        public static string lblMultiplyHour {
            get {
                return ResourceManager.GetString("lblMultiplyHour", resourceCulture);
            }
        }
        
        public static string lblName {
            get {
                return ResourceManager.GetString("lblName", resourceCulture);
            }
        }
        
        public static string lblNameDoc {
            get {
                return ResourceManager.GetString("lblNameDoc", resourceCulture);
            }
        }
        
        public static string lblNameGrParam {
            get {
                return ResourceManager.GetString("lblNameGrParam", resourceCulture);
            }
        }
        
        public static string lblNameGrRep {
            get {
                return ResourceManager.GetString("lblNameGrRep", resourceCulture);
            }
        }
        
        public static string lblNameObj {
            get {
                return ResourceManager.GetString("lblNameObj", resourceCulture);
            }
        }
        
        public static string lblNameRep {
            get {
                return ResourceManager.GetString("lblNameRep", resourceCulture);
            }
        }
        
        public static string lblNullValue {
            get {
                return ResourceManager.GetString("lblNullValue", resourceCulture);
            }
        }
        
        public static string lblNulValue {
            get {
                return ResourceManager.GetString("lblNulValue", resourceCulture);
            }
        }
        
        public static string lblNum {
            get {
                return ResourceManager.GetString("lblNum", resourceCulture);
            }
        }
        
        public static string lblNumList {
            get {
                return ResourceManager.GetString("lblNumList", resourceCulture);
            }
        }
        
        public static string lblNumRepeat {
            get {
                return ResourceManager.GetString("lblNumRepeat", resourceCulture);
            }
        }
        
        public static string lblOf {
            get {
                return ResourceManager.GetString("lblOf", resourceCulture);
            }
        }
        
        public static string lblOnlyGroupPosValues {
            get {
                return ResourceManager.GetString("lblOnlyGroupPosValues", resourceCulture);
            }
        }
        
        public static string lblParamName {
            get {
                return ResourceManager.GetString("lblParamName", resourceCulture);
            }
        }
        
        public static string lblParamTempl {
            get {
                return ResourceManager.GetString("lblParamTempl", resourceCulture);
            }
        }
        
        public static string lblPeriodEndRN {
            get {
                return ResourceManager.GetString("lblPeriodEndRN", resourceCulture);
            }
        }
        
        public static string lblPeriodFrom {
            get {
                return ResourceManager.GetString("lblPeriodFrom", resourceCulture);
            }
        }
        
        public static string lblPeriodIntegr {
            get {
                return ResourceManager.GetString("lblPeriodIntegr", resourceCulture);
            }
        }
        
        public static string lblPeriodStartRN {
            get {
                return ResourceManager.GetString("lblPeriodStartRN", resourceCulture);
            }
        }
        
        public static string lblPointName {
            get {
                return ResourceManager.GetString("lblPointName", resourceCulture);
            }
        }
        
        public static string lblPowerLimit {
            get {
                return ResourceManager.GetString("lblPowerLimit", resourceCulture);
            }
        }
        
        public static string lblReadCounter {
            get {
                return ResourceManager.GetString("lblReadCounter", resourceCulture);
            }
        }
        
        public static string lblReadGraph {
            get {
                return ResourceManager.GetString("lblReadGraph", resourceCulture);
            }
        }
        
        public static string lblReadJournal {
            get {
                return ResourceManager.GetString("lblReadJournal", resourceCulture);
            }
        }
        
        public static string lblReadOnce {
            get {
                return ResourceManager.GetString("lblReadOnce", resourceCulture);
            }
        }
        
        public static string lblReadParams {
            get {
                return ResourceManager.GetString("lblReadParams", resourceCulture);
            }
        }
        
        public static string lblReadProfile {
            get {
                return ResourceManager.GetString("lblReadProfile", resourceCulture);
            }
        }
        
        public static string lblReadQParams {
            get {
                return ResourceManager.GetString("lblReadQParams", resourceCulture);
            }
        }
        
        public static string lblRequestAutostart {
            get {
                return ResourceManager.GetString("lblRequestAutostart", resourceCulture);
            }
        }
        
        public static string lblRes {
            get {
                return ResourceManager.GetString("lblRes", resourceCulture);
            }
        }
        
        public static string lblRight {
            get {
                return ResourceManager.GetString("lblRight", resourceCulture);
            }
        }
        
        public static string lblRound {
            get {
                return ResourceManager.GetString("lblRound", resourceCulture);
            }
        }
        
        public static string lblRoundDigit {
            get {
                return ResourceManager.GetString("lblRoundDigit", resourceCulture);
            }
        }
        
        public static string lblRoundKoeff {
            get {
                return ResourceManager.GetString("lblRoundKoeff", resourceCulture);
            }
        }
        
        public static string lblRoundType {
            get {
                return ResourceManager.GetString("lblRoundType", resourceCulture);
            }
        }
        
        public static string lblScriptErrorCode {
            get {
                return ResourceManager.GetString("lblScriptErrorCode", resourceCulture);
            }
        }
        
        public static string lblScriptErrorDescr {
            get {
                return ResourceManager.GetString("lblScriptErrorDescr", resourceCulture);
            }
        }
        
        public static string lblScriptErrorPriority {
            get {
                return ResourceManager.GetString("lblScriptErrorPriority", resourceCulture);
            }
        }
        
        public static string lblScriptName {
            get {
                return ResourceManager.GetString("lblScriptName", resourceCulture);
            }
        }
        
        public static string lblSelectNodeDenom {
            get {
                return ResourceManager.GetString("lblSelectNodeDenom", resourceCulture);
            }
        }
        
        public static string lblSendingNodeDenom {
            get {
                return ResourceManager.GetString("lblSendingNodeDenom", resourceCulture);
            }
        }
        
        public static string lblSerial {
            get {
                return ResourceManager.GetString("lblSerial", resourceCulture);
            }
        }
        
        public static string lblServPeriod {
            get {
                return ResourceManager.GetString("lblServPeriod", resourceCulture);
            }
        }
        
        public static string lblServTime {
            get {
                return ResourceManager.GetString("lblServTime", resourceCulture);
            }
        }
        
        public static string lblShina {
            get {
                return ResourceManager.GetString("lblShina", resourceCulture);
            }
        }
        
        public static string lblState {
            get {
                return ResourceManager.GetString("lblState", resourceCulture);
            }
        }
        
        public static string lblStatusStr {
            get {
                return ResourceManager.GetString("lblStatusStr", resourceCulture);
            }
        }
        
        public static string lblSum {
            get {
                return ResourceManager.GetString("lblSum", resourceCulture);
            }
        }
        
        public static string lblTechnicalReport {
            get {
                return ResourceManager.GetString("lblTechnicalReport", resourceCulture);
            }
        }
        
        public static string lblTime {
            get {
                return ResourceManager.GetString("lblTime", resourceCulture);
            }
        }
        
        public static string lblTimeHours {
            get {
                return ResourceManager.GetString("lblTimeHours", resourceCulture);
            }
        }
        
        public static string lblTimeInterval {
            get {
                return ResourceManager.GetString("lblTimeInterval", resourceCulture);
            }
        }
        
        public static string lblTimeSlashData {
            get {
                return ResourceManager.GetString("lblTimeSlashData", resourceCulture);
            }
        }
        
        public static string lblTo {
            get {
                return ResourceManager.GetString("lblTo", resourceCulture);
            }
        }
        
        public static string lblToDate {
            get {
                return ResourceManager.GetString("lblToDate", resourceCulture);
            }
        }
        
        public static string lblToler {
            get {
                return ResourceManager.GetString("lblToler", resourceCulture);
            }
        }
        
        public static string lblTradeZone {
            get {
                return ResourceManager.GetString("lblTradeZone", resourceCulture);
            }
        }
        
        public static string lblTypeClass {
            get {
                return ResourceManager.GetString("lblTypeClass", resourceCulture);
            }
        }
        
        public static string lblTypeMaket {
            get {
                return ResourceManager.GetString("lblTypeMaket", resourceCulture);
            }
        }
        
        public static string lblTypeShort {
            get {
                return ResourceManager.GetString("lblTypeShort", resourceCulture);
            }
        }
        
        public static string lblUsedESign {
            get {
                return ResourceManager.GetString("lblUsedESign", resourceCulture);
            }
        }
        
        public static string lblValSql {
            get {
                return ResourceManager.GetString("lblValSql", resourceCulture);
            }
        }
        
        public static string lblVocSql {
            get {
                return ResourceManager.GetString("lblVocSql", resourceCulture);
            }
        }
        
        public static string lblWithLoss {
            get {
                return ResourceManager.GetString("lblWithLoss", resourceCulture);
            }
        }
        
        public static string lblWithoutLoss {
            get {
                return ResourceManager.GetString("lblWithoutLoss", resourceCulture);
            }
        }
        
        public static string lbMessage {
            get {
                return ResourceManager.GetString("lbMessage", resourceCulture);
            }
        }
        
        public static string lbNoAsk {
            get {
                return ResourceManager.GetString("lbNoAsk", resourceCulture);
            }
        }
        
        public static string lbWithoutPort {
            get {
                return ResourceManager.GetString("lbWithoutPort", resourceCulture);
            }
        }
        
        public static string lEICCode {
            get {
                return ResourceManager.GetString("lEICCode", resourceCulture);
            }
        }
        
        public static string less5daysAgo {
            get {
                return ResourceManager.GetString("less5daysAgo", resourceCulture);
            }
        }
        
        public static string logAddArchiveDataError {
            get {
                return ResourceManager.GetString("logAddArchiveDataError", resourceCulture);
            }
        }
        
        public static string logAddFider {
            get {
                return ResourceManager.GetString("logAddFider", resourceCulture);
            }
        }
        
        public static string logAddRec {
            get {
                return ResourceManager.GetString("logAddRec", resourceCulture);
            }
        }
        
        public static string logAlarm {
            get {
                return ResourceManager.GetString("logAlarm", resourceCulture);
            }
        }
        
        public static string logAnalyzeStart {
            get {
                return ResourceManager.GetString("logAnalyzeStart", resourceCulture);
            }
        }
        
        public static string logAppOrServiceWasStarted {
            get {
                return ResourceManager.GetString("logAppOrServiceWasStarted", resourceCulture);
            }
        }
        
        public static string logArcClear {
            get {
                return ResourceManager.GetString("logArcClear", resourceCulture);
            }
        }
        
        public static string logArcRecSave {
            get {
                return ResourceManager.GetString("logArcRecSave", resourceCulture);
            }
        }
        
        public static string logAuthErrorShort {
            get {
                return ResourceManager.GetString("logAuthErrorShort", resourceCulture);
            }
        }
        
        public static string logAutoMeterListUpdate {
            get {
                return ResourceManager.GetString("logAutoMeterListUpdate", resourceCulture);
            }
        }
        
        public static string logBalanceResult {
            get {
                return ResourceManager.GetString("logBalanceResult", resourceCulture);
            }
        }
        
        public static string logBufIsSmall {
            get {
                return ResourceManager.GetString("logBufIsSmall", resourceCulture);
            }
        }
        
        public static string logCalcAutoread {
            get {
                return ResourceManager.GetString("logCalcAutoread", resourceCulture);
            }
        }
        
        public static string logCalcAutoreadFider {
            get {
                return ResourceManager.GetString("logCalcAutoreadFider", resourceCulture);
            }
        }
        
        public static string logCalcAutoreadLinked {
            get {
                return ResourceManager.GetString("logCalcAutoreadLinked", resourceCulture);
            }
        }
        
        public static string logCalcCommPrognosisScheme {
            get {
                return ResourceManager.GetString("logCalcCommPrognosisScheme", resourceCulture);
            }
        }
        
        public static string logCalcEnd {
            get {
                return ResourceManager.GetString("logCalcEnd", resourceCulture);
            }
        }
        
        public static string logCalcFillScheme {
            get {
                return ResourceManager.GetString("logCalcFillScheme", resourceCulture);
            }
        }
        
        public static string logCalcGr {
            get {
                return ResourceManager.GetString("logCalcGr", resourceCulture);
            }
        }
        
        public static string logCalcGr30Error {
            get {
                return ResourceManager.GetString("logCalcGr30Error", resourceCulture);
            }
        }
        
        public static string logCalcGrError {
            get {
                return ResourceManager.GetString("logCalcGrError", resourceCulture);
            }
        }
        
        public static string logCalcGrLinkedMeters {
            get {
                return ResourceManager.GetString("logCalcGrLinkedMeters", resourceCulture);
            }
        }
        
        public static string logCalcGrP {
            get {
                return ResourceManager.GetString("logCalcGrP", resourceCulture);
            }
        }
        
        public static string logCalcGrPDisabled {
            get {
                return ResourceManager.GetString("logCalcGrPDisabled", resourceCulture);
            }
        }
        
        public static string logCalcGrPError {
            get {
                return ResourceManager.GetString("logCalcGrPError", resourceCulture);
            }
        }
        
        public static string logCalcGrPFider {
            get {
                return ResourceManager.GetString("logCalcGrPFider", resourceCulture);
            }
        }
        
        public static string logCalcGrPLinked {
            get {
                return ResourceManager.GetString("logCalcGrPLinked", resourceCulture);
            }
        }
        
        public static string logCalcTechPrognosisScheme {
            get {
                return ResourceManager.GetString("logCalcTechPrognosisScheme", resourceCulture);
            }
        }
        
        public static string logCalculatingData {
            get {
                return ResourceManager.GetString("logCalculatingData", resourceCulture);
            }
        }
        
        public static string logCalling {
            get {
                return ResourceManager.GetString("logCalling", resourceCulture);
            }
        }
        
        public static string logCallNumNotEnter {
            get {
                return ResourceManager.GetString("logCallNumNotEnter", resourceCulture);
            }
        }
        
        public static string logCannotSync {
            get {
                return ResourceManager.GetString("logCannotSync", resourceCulture);
            }
        }
        
        public static string logCannotSync50 {
            get {
                return ResourceManager.GetString("logCannotSync50", resourceCulture);
            }
        }
        
        public static string logChangeSpeed300 {
            get {
                return ResourceManager.GetString("logChangeSpeed300", resourceCulture);
            }
        }
        
        public static string logChangeSpeedX {
            get {
                return ResourceManager.GetString("logChangeSpeedX", resourceCulture);
            }
        }
        
        public static string logCheckEmailBad {
            get {
                return ResourceManager.GetString("logCheckEmailBad", resourceCulture);
            }
        }
        
        public static string logCheckEmailOK {
            get {
                return ResourceManager.GetString("logCheckEmailOK", resourceCulture);
            }
        }
        
        public static string logCheckHaspStart {
            get {
                return ResourceManager.GetString("logCheckHaspStart", resourceCulture);
            }
        }
        
        public static string logCheckUpdates {
            get {
                return ResourceManager.GetString("logCheckUpdates", resourceCulture);
            }
        }
        
        public static string logCheckUpdatesFinished {
            get {
                return ResourceManager.GetString("logCheckUpdatesFinished", resourceCulture);
            }
        }
        
        public static string logCheckUspdDB {
            get {
                return ResourceManager.GetString("logCheckUspdDB", resourceCulture);
            }
        }
        
        public static string logClient104Connected {
            get {
                return ResourceManager.GetString("logClient104Connected", resourceCulture);
            }
        }
        
        public static string logCloseConnect {
            get {
                return ResourceManager.GetString("logCloseConnect", resourceCulture);
            }
        }
        
        public static string logCommuutationPik {
            get {
                return ResourceManager.GetString("logCommuutationPik", resourceCulture);
            }
        }
        
        public static string logCommuutationPik2 {
            get {
                return ResourceManager.GetString("logCommuutationPik2", resourceCulture);
            }
        }
        
        public static string logComportOpen {
            get {
                return ResourceManager.GetString("logComportOpen", resourceCulture);
            }
        }
        
        public static string logComPortPoolFind {
            get {
                return ResourceManager.GetString("logComPortPoolFind", resourceCulture);
            }
        }
        
        public static string logComPortPoolNoPorts {
            get {
                return ResourceManager.GetString("logComPortPoolNoPorts", resourceCulture);
            }
        }
        
        public static string logComPortPoolSerch {
            get {
                return ResourceManager.GetString("logComPortPoolSerch", resourceCulture);
            }
        }
        
        public static string logComPortQuery {
            get {
                return ResourceManager.GetString("logComPortQuery", resourceCulture);
            }
        }
        
        public static string logComPortQueryLength {
            get {
                return ResourceManager.GetString("logComPortQueryLength", resourceCulture);
            }
        }
        
        public static string logComPortQueryOwner {
            get {
                return ResourceManager.GetString("logComPortQueryOwner", resourceCulture);
            }
        }
        
        public static string logConfErrInProtocol {
            get {
                return ResourceManager.GetString("logConfErrInProtocol", resourceCulture);
            }
        }
        
        public static string logConnect {
            get {
                return ResourceManager.GetString("logConnect", resourceCulture);
            }
        }
        
        public static string logConnectError {
            get {
                return ResourceManager.GetString("logConnectError", resourceCulture);
            }
        }
        
        public static string logConnectErrorPause {
            get {
                return ResourceManager.GetString("logConnectErrorPause", resourceCulture);
            }
        }
        
        public static string logConnectionTimeLimit {
            get {
                return ResourceManager.GetString("logConnectionTimeLimit", resourceCulture);
            }
        }
        
        public static string logConnectIsClose {
            get {
                return ResourceManager.GetString("logConnectIsClose", resourceCulture);
            }
        }
        
        public static string logConnectLost {
            get {
                return ResourceManager.GetString("logConnectLost", resourceCulture);
            }
        }
        
        public static string logConnectSuccess {
            get {
                return ResourceManager.GetString("logConnectSuccess", resourceCulture);
            }
        }
        
        public static string logCopy30Linked {
            get {
                return ResourceManager.GetString("logCopy30Linked", resourceCulture);
            }
        }
        
        public static string logCopyGrToGr30 {
            get {
                return ResourceManager.GetString("logCopyGrToGr30", resourceCulture);
            }
        }
        
        public static string logCrcError {
            get {
                return ResourceManager.GetString("logCrcError", resourceCulture);
            }
        }
        
        public static string logCreateCalcGroup {
            get {
                return ResourceManager.GetString("logCreateCalcGroup", resourceCulture);
            }
        }
        
        public static string logCreateConnectionFail {
            get {
                return ResourceManager.GetString("logCreateConnectionFail", resourceCulture);
            }
        }
        
        public static string logCreateConnectionFail_Busy {
            get {
                return ResourceManager.GetString("logCreateConnectionFail_Busy", resourceCulture);
            }
        }
        
        public static string logCreateMeterList {
            get {
                return ResourceManager.GetString("logCreateMeterList", resourceCulture);
            }
        }
        
        public static string logCreateNode {
            get {
                return ResourceManager.GetString("logCreateNode", resourceCulture);
            }
        }
        
        public static string logCurrentReadings {
            get {
                return ResourceManager.GetString("logCurrentReadings", resourceCulture);
            }
        }
        
        public static string logDataNotFoundFider {
            get {
                return ResourceManager.GetString("logDataNotFoundFider", resourceCulture);
            }
        }
        
        public static string logDataNullFider {
            get {
                return ResourceManager.GetString("logDataNullFider", resourceCulture);
            }
        }
        
        public static string logDbEcError {
            get {
                return ResourceManager.GetString("logDbEcError", resourceCulture);
            }
        }
        
        public static string logDelArcRec {
            get {
                return ResourceManager.GetString("logDelArcRec", resourceCulture);
            }
        }
        
        public static string logDelArcRecTask {
            get {
                return ResourceManager.GetString("logDelArcRecTask", resourceCulture);
            }
        }
        
        public static string logDeleteMaketTransport {
            get {
                return ResourceManager.GetString("logDeleteMaketTransport", resourceCulture);
            }
        }
        
        public static string logDelOldArcRec {
            get {
                return ResourceManager.GetString("logDelOldArcRec", resourceCulture);
            }
        }
        
        public static string logDelOldArcRecFiles {
            get {
                return ResourceManager.GetString("logDelOldArcRecFiles", resourceCulture);
            }
        }
        
        public static string logDelOldLogs {
            get {
                return ResourceManager.GetString("logDelOldLogs", resourceCulture);
            }
        }
        
        public static string logDemoLimitDays {
            get {
                return ResourceManager.GetString("logDemoLimitDays", resourceCulture);
            }
        }
        
        public static string logDeviceVersion {
            get {
                return ResourceManager.GetString("logDeviceVersion", resourceCulture);
            }
        }
        
        public static string logEditCalculatedDataParam {
            get {
                return ResourceManager.GetString("logEditCalculatedDataParam", resourceCulture);
            }
        }
        
        public static string logEditFider {
            get {
                return ResourceManager.GetString("logEditFider", resourceCulture);
            }
        }
        
        public static string logEditMaketTransport {
            get {
                return ResourceManager.GetString("logEditMaketTransport", resourceCulture);
            }
        }
        
        public static string logEGDataError {
            get {
                return ResourceManager.GetString("logEGDataError", resourceCulture);
            }
        }
        
        public static string logEGNotEnoughData {
            get {
                return ResourceManager.GetString("logEGNotEnoughData", resourceCulture);
            }
        }
        
        public static string logEGRecordNotFound {
            get {
                return ResourceManager.GetString("logEGRecordNotFound", resourceCulture);
            }
        }
        
        public static string logElementGroupFind {
            get {
                return ResourceManager.GetString("logElementGroupFind", resourceCulture);
            }
        }
        
        public static string logEntriesAdded {
            get {
                return ResourceManager.GetString("logEntriesAdded", resourceCulture);
            }
        }
        
        public static string logErrCheckData {
            get {
                return ResourceManager.GetString("logErrCheckData", resourceCulture);
            }
        }
        
        public static string logErrCheckDB {
            get {
                return ResourceManager.GetString("logErrCheckDB", resourceCulture);
            }
        }
        
        public static string logErrCloseConnect {
            get {
                return ResourceManager.GetString("logErrCloseConnect", resourceCulture);
            }
        }
        
        public static string logErrCodMaket {
            get {
                return ResourceManager.GetString("logErrCodMaket", resourceCulture);
            }
        }
        
        public static string logErrCodMaket2 {
            get {
                return ResourceManager.GetString("logErrCodMaket2", resourceCulture);
            }
        }
        
        public static string logErrCreatePacket {
            get {
                return ResourceManager.GetString("logErrCreatePacket", resourceCulture);
            }
        }
        
        public static string logErrCritic {
            get {
                return ResourceManager.GetString("logErrCritic", resourceCulture);
            }
        }
        
        public static string logErrDataFider {
            get {
                return ResourceManager.GetString("logErrDataFider", resourceCulture);
            }
        }
        
        public static string logErrDataParse {
            get {
                return ResourceManager.GetString("logErrDataParse", resourceCulture);
            }
        }
        
        public static string logErrDelArcRecord {
            get {
                return ResourceManager.GetString("logErrDelArcRecord", resourceCulture);
            }
        }
        
        public static string logErrDelLinkFider {
            get {
                return ResourceManager.GetString("logErrDelLinkFider", resourceCulture);
            }
        }
        
        public static string logErrDelTask {
            get {
                return ResourceManager.GetString("logErrDelTask", resourceCulture);
            }
        }
        
        public static string logErrDog {
            get {
                return ResourceManager.GetString("logErrDog", resourceCulture);
            }
        }
        
        public static string logErrGetBalance {
            get {
                return ResourceManager.GetString("logErrGetBalance", resourceCulture);
            }
        }
        
        public static string logErrGetBalanceGroup {
            get {
                return ResourceManager.GetString("logErrGetBalanceGroup", resourceCulture);
            }
        }
        
        public static string logErrorInitListFiles {
            get {
                return ResourceManager.GetString("logErrorInitListFiles", resourceCulture);
            }
        }
        
        public static string logErrorMeterConnect {
            get {
                return ResourceManager.GetString("logErrorMeterConnect", resourceCulture);
            }
        }
        
        public static string logErrorMeterListCreate {
            get {
                return ResourceManager.GetString("logErrorMeterListCreate", resourceCulture);
            }
        }
        
        public static string logErrorPacketWrite {
            get {
                return ResourceManager.GetString("logErrorPacketWrite", resourceCulture);
            }
        }
        
        public static string logErrorReadCurrData {
            get {
                return ResourceManager.GetString("logErrorReadCurrData", resourceCulture);
            }
        }
        
        public static string logErrorReadPacket {
            get {
                return ResourceManager.GetString("logErrorReadPacket", resourceCulture);
            }
        }
        
        public static string logErrorReadParam {
            get {
                return ResourceManager.GetString("logErrorReadParam", resourceCulture);
            }
        }
        
        public static string logErrParam {
            get {
                return ResourceManager.GetString("logErrParam", resourceCulture);
            }
        }
        
        public static string logErrSaveFile {
            get {
                return ResourceManager.GetString("logErrSaveFile", resourceCulture);
            }
        }
        
        public static string logEventsError {
            get {
                return ResourceManager.GetString("logEventsError", resourceCulture);
            }
        }
        
        public static string logEventsFileStart {
            get {
                return ResourceManager.GetString("logEventsFileStart", resourceCulture);
            }
        }
        
        public static string logEventsLimit {
            get {
                return ResourceManager.GetString("logEventsLimit", resourceCulture);
            }
        }
        
        public static string logEventsLimitValue {
            get {
                return ResourceManager.GetString("logEventsLimitValue", resourceCulture);
            }
        }
        
        public static string logEventsLimitValue2 {
            get {
                return ResourceManager.GetString("logEventsLimitValue2", resourceCulture);
            }
        }
        
        public static string logEventsNew {
            get {
                return ResourceManager.GetString("logEventsNew", resourceCulture);
            }
        }
        
        public static string logEventsPercent {
            get {
                return ResourceManager.GetString("logEventsPercent", resourceCulture);
            }
        }
        
        public static string logEventsPlay {
            get {
                return ResourceManager.GetString("logEventsPlay", resourceCulture);
            }
        }
        
        public static string logEventsSMS {
            get {
                return ResourceManager.GetString("logEventsSMS", resourceCulture);
            }
        }
        
        public static string logEventUseCkeck {
            get {
                return ResourceManager.GetString("logEventUseCkeck", resourceCulture);
            }
        }
        
        public static string logExceptCode {
            get {
                return ResourceManager.GetString("logExceptCode", resourceCulture);
            }
        }
        
        public static string logExecRemoteCommand {
            get {
                return ResourceManager.GetString("logExecRemoteCommand", resourceCulture);
            }
        }
        
        public static string logExistRec {
            get {
                return ResourceManager.GetString("logExistRec", resourceCulture);
            }
        }
        
        public static string logFailRemove {
            get {
                return ResourceManager.GetString("logFailRemove", resourceCulture);
            }
        }
        
        public static string logFeedersFound {
            get {
                return ResourceManager.GetString("logFeedersFound", resourceCulture);
            }
        }
        
        public static string logFileLoadErr {
            get {
                return ResourceManager.GetString("logFileLoadErr", resourceCulture);
            }
        }
        
        public static string logFileLoadError {
            get {
                return ResourceManager.GetString("logFileLoadError", resourceCulture);
            }
        }
        
        public static string logFileLoading {
            get {
                return ResourceManager.GetString("logFileLoading", resourceCulture);
            }
        }
        
        public static string logFileOperationError {
            get {
                return ResourceManager.GetString("logFileOperationError", resourceCulture);
            }
        }
        
        public static string logFillMeterCommPrognosis {
            get {
                return ResourceManager.GetString("logFillMeterCommPrognosis", resourceCulture);
            }
        }
        
        public static string logFillMeterData {
            get {
                return ResourceManager.GetString("logFillMeterData", resourceCulture);
            }
        }
        
        public static string logFillMeterTechPrognosis {
            get {
                return ResourceManager.GetString("logFillMeterTechPrognosis", resourceCulture);
            }
        }
        
        public static string logFormMaket {
            get {
                return ResourceManager.GetString("logFormMaket", resourceCulture);
            }
        }
        
        public static string logGerHourGrFor {
            get {
                return ResourceManager.GetString("logGerHourGrFor", resourceCulture);
            }
        }
        
        public static string logGetArhiveDataForDate {
            get {
                return ResourceManager.GetString("logGetArhiveDataForDate", resourceCulture);
            }
        }
        
        public static string logGetDataFromTo {
            get {
                return ResourceManager.GetString("logGetDataFromTo", resourceCulture);
            }
        }
        
        public static string logGetMeterInerval {
            get {
                return ResourceManager.GetString("logGetMeterInerval", resourceCulture);
            }
        }
        
        public static string logGetQualityParamsFromDb {
            get {
                return ResourceManager.GetString("logGetQualityParamsFromDb", resourceCulture);
            }
        }
        
        public static string logGetReadings {
            get {
                return ResourceManager.GetString("logGetReadings", resourceCulture);
            }
        }
        
        public static string logGetSerial {
            get {
                return ResourceManager.GetString("logGetSerial", resourceCulture);
            }
        }
        
        public static string logGrKoef {
            get {
                return ResourceManager.GetString("logGrKoef", resourceCulture);
            }
        }
        
        public static string logHandshakeErrorNum {
            get {
                return ResourceManager.GetString("logHandshakeErrorNum", resourceCulture);
            }
        }
        
        public static string logHandshakeTry {
            get {
                return ResourceManager.GetString("logHandshakeTry", resourceCulture);
            }
        }
        
        public static string logHandshakeWrongPass {
            get {
                return ResourceManager.GetString("logHandshakeWrongPass", resourceCulture);
            }
        }
        
        public static string logIBSUnbalanceMMSMaketStarted {
            get {
                return ResourceManager.GetString("logIBSUnbalanceMMSMaketStarted", resourceCulture);
            }
        }
        
        public static string logIncorrectAddr {
            get {
                return ResourceManager.GetString("logIncorrectAddr", resourceCulture);
            }
        }
        
        public static string logIncorrectCRC {
            get {
                return ResourceManager.GetString("logIncorrectCRC", resourceCulture);
            }
        }
        
        public static string logIncorrectPointer {
            get {
                return ResourceManager.GetString("logIncorrectPointer", resourceCulture);
            }
        }
        
        public static string logIncorrLength {
            get {
                return ResourceManager.GetString("logIncorrLength", resourceCulture);
            }
        }
        
        public static string logInitConnectBad {
            get {
                return ResourceManager.GetString("logInitConnectBad", resourceCulture);
            }
        }
        
        public static string logInitConnectOk {
            get {
                return ResourceManager.GetString("logInitConnectOk", resourceCulture);
            }
        }
        
        public static string logInitError {
            get {
                return ResourceManager.GetString("logInitError", resourceCulture);
            }
        }
        
        public static string logInitMetersError {
            get {
                return ResourceManager.GetString("logInitMetersError", resourceCulture);
            }
        }
        
        public static string logInitSucces {
            get {
                return ResourceManager.GetString("logInitSucces", resourceCulture);
            }
        }
        
        public static string logKeyAppNotFound {
            get {
                return ResourceManager.GetString("logKeyAppNotFound", resourceCulture);
            }
        }
        
        public static string logKeySerNotFound {
            get {
                return ResourceManager.GetString("logKeySerNotFound", resourceCulture);
            }
        }
        
        public static string logKTCh {
            get {
                return ResourceManager.GetString("logKTCh", resourceCulture);
            }
        }
        
        public static string logLastCheckDate {
            get {
                return ResourceManager.GetString("logLastCheckDate", resourceCulture);
            }
        }
        
        public static string logLastDateofData {
            get {
                return ResourceManager.GetString("logLastDateofData", resourceCulture);
            }
        }
        
        public static string logLinkMeterRpoint {
            get {
                return ResourceManager.GetString("logLinkMeterRpoint", resourceCulture);
            }
        }
        
        public static string logLoadArchiveData {
            get {
                return ResourceManager.GetString("logLoadArchiveData", resourceCulture);
            }
        }
        
        public static string logLoadArchiveDataDb {
            get {
                return ResourceManager.GetString("logLoadArchiveDataDb", resourceCulture);
            }
        }
        
        public static string logLoadArchiveDataFromDate {
            get {
                return ResourceManager.GetString("logLoadArchiveDataFromDate", resourceCulture);
            }
        }
        
        public static string logLoadArchiveDataFromDevice {
            get {
                return ResourceManager.GetString("logLoadArchiveDataFromDevice", resourceCulture);
            }
        }
        
        public static string logLoadArchiveDataGetFor {
            get {
                return ResourceManager.GetString("logLoadArchiveDataGetFor", resourceCulture);
            }
        }
        
        public static string logLoadArchiveDataLastData {
            get {
                return ResourceManager.GetString("logLoadArchiveDataLastData", resourceCulture);
            }
        }
        
        public static string logLoadArchiveDataLastDataMeter {
            get {
                return ResourceManager.GetString("logLoadArchiveDataLastDataMeter", resourceCulture);
            }
        }
        
        public static string logLoadArchiveDataNoData {
            get {
                return ResourceManager.GetString("logLoadArchiveDataNoData", resourceCulture);
            }
        }
        
        public static string logLoadArchiveFromTo {
            get {
                return ResourceManager.GetString("logLoadArchiveFromTo", resourceCulture);
            }
        }
        
        public static string logLoadAutoreadProfile {
            get {
                return ResourceManager.GetString("logLoadAutoreadProfile", resourceCulture);
            }
        }
        
        public static string logLoadComlete {
            get {
                return ResourceManager.GetString("logLoadComlete", resourceCulture);
            }
        }
        
        public static string logLoadCurrent {
            get {
                return ResourceManager.GetString("logLoadCurrent", resourceCulture);
            }
        }
        
        public static string logLoadCurrentData {
            get {
                return ResourceManager.GetString("logLoadCurrentData", resourceCulture);
            }
        }
        
        public static string logLoadEnergyParam {
            get {
                return ResourceManager.GetString("logLoadEnergyParam", resourceCulture);
            }
        }
        
        public static string logLoadEnergyParam2 {
            get {
                return ResourceManager.GetString("logLoadEnergyParam2", resourceCulture);
            }
        }
        
        public static string logLoadEnergyParamDb {
            get {
                return ResourceManager.GetString("logLoadEnergyParamDb", resourceCulture);
            }
        }
        
        public static string logLoadEnergyParamError {
            get {
                return ResourceManager.GetString("logLoadEnergyParamError", resourceCulture);
            }
        }
        
        public static string logLoadEnergyParamNotSupport {
            get {
                return ResourceManager.GetString("logLoadEnergyParamNotSupport", resourceCulture);
            }
        }
        
        public static string logLoadLogEventData {
            get {
                return ResourceManager.GetString("logLoadLogEventData", resourceCulture);
            }
        }
        
        public static string logLoadLogEventDataDb {
            get {
                return ResourceManager.GetString("logLoadLogEventDataDb", resourceCulture);
            }
        }
        
        public static string logLoadLogEventDataError {
            get {
                return ResourceManager.GetString("logLoadLogEventDataError", resourceCulture);
            }
        }
        
        public static string logLoadLogEventDataFromDevice {
            get {
                return ResourceManager.GetString("logLoadLogEventDataFromDevice", resourceCulture);
            }
        }
        
        public static string logLoadProfileData {
            get {
                return ResourceManager.GetString("logLoadProfileData", resourceCulture);
            }
        }
        
        public static string logLoadProfileDataDays {
            get {
                return ResourceManager.GetString("logLoadProfileDataDays", resourceCulture);
            }
        }
        
        public static string logLoadProfileDataDb {
            get {
                return ResourceManager.GetString("logLoadProfileDataDb", resourceCulture);
            }
        }
        
        public static string logLoadProfileDataFromDate {
            get {
                return ResourceManager.GetString("logLoadProfileDataFromDate", resourceCulture);
            }
        }
        
        public static string logLoadProfileDataNotNeed {
            get {
                return ResourceManager.GetString("logLoadProfileDataNotNeed", resourceCulture);
            }
        }
        
        public static string logLoadQualityParams {
            get {
                return ResourceManager.GetString("logLoadQualityParams", resourceCulture);
            }
        }
        
        public static string logLogger {
            get {
                return ResourceManager.GetString("logLogger", resourceCulture);
            }
        }
        
        public static string loglogLoadArchiveDataCount {
            get {
                return ResourceManager.GetString("loglogLoadArchiveDataCount", resourceCulture);
            }
        }
        
        public static string logMaketServNotRun {
            get {
                return ResourceManager.GetString("logMaketServNotRun", resourceCulture);
            }
        }
        
        public static string logManualMaketNotFirstSector {
            get {
                return ResourceManager.GetString("logManualMaketNotFirstSector", resourceCulture);
            }
        }
        
        public static string logMeterAnswer {
            get {
                return ResourceManager.GetString("logMeterAnswer", resourceCulture);
            }
        }
        
        public static string logMeterClose {
            get {
                return ResourceManager.GetString("logMeterClose", resourceCulture);
            }
        }
        
        public static string logMeterEventAttention {
            get {
                return ResourceManager.GetString("logMeterEventAttention", resourceCulture);
            }
        }
        
        public static string logMeterInfo {
            get {
                return ResourceManager.GetString("logMeterInfo", resourceCulture);
            }
        }
        
        public static string logMeterNewTime {
            get {
                return ResourceManager.GetString("logMeterNewTime", resourceCulture);
            }
        }
        
        public static string logMeterNotAnswer {
            get {
                return ResourceManager.GetString("logMeterNotAnswer", resourceCulture);
            }
        }
        
        public static string logMeterNotFoundOnPoint {
            get {
                return ResourceManager.GetString("logMeterNotFoundOnPoint", resourceCulture);
            }
        }
        
        public static string logMeterSelected {
            get {
                return ResourceManager.GetString("logMeterSelected", resourceCulture);
            }
        }
        
        public static string logMeterSerial {
            get {
                return ResourceManager.GetString("logMeterSerial", resourceCulture);
            }
        }
        
        public static string logMeterSyncNewTime {
            get {
                return ResourceManager.GetString("logMeterSyncNewTime", resourceCulture);
            }
        }
        
        public static string logMeterType {
            get {
                return ResourceManager.GetString("logMeterType", resourceCulture);
            }
        }
        
        public static string logMeterVersion {
            get {
                return ResourceManager.GetString("logMeterVersion", resourceCulture);
            }
        }
        
        public static string logModemBroken {
            get {
                return ResourceManager.GetString("logModemBroken", resourceCulture);
            }
        }
        
        public static string logModemEmptyConnectString {
            get {
                return ResourceManager.GetString("logModemEmptyConnectString", resourceCulture);
            }
        }
        
        public static string logMoveFile {
            get {
                return ResourceManager.GetString("logMoveFile", resourceCulture);
            }
        }
        
        public static string logMultimMonitorOnly {
            get {
                return ResourceManager.GetString("logMultimMonitorOnly", resourceCulture);
            }
        }
        
        public static string logNeedUpdate {
            get {
                return ResourceManager.GetString("logNeedUpdate", resourceCulture);
            }
        }
        
        public static string logNewSendTask {
            get {
                return ResourceManager.GetString("logNewSendTask", resourceCulture);
            }
        }
        
        public static string logNoAnswer {
            get {
                return ResourceManager.GetString("logNoAnswer", resourceCulture);
            }
        }
        
        public static string logNoAnswerFromMeter {
            get {
                return ResourceManager.GetString("logNoAnswerFromMeter", resourceCulture);
            }
        }
        
        public static string logNoAutoreadEc {
            get {
                return ResourceManager.GetString("logNoAutoreadEc", resourceCulture);
            }
        }
        
        public static string logNoAutoreadForMeter {
            get {
                return ResourceManager.GetString("logNoAutoreadForMeter", resourceCulture);
            }
        }
        
        public static string logNoBegChar {
            get {
                return ResourceManager.GetString("logNoBegChar", resourceCulture);
            }
        }
        
        public static string logNoData {
            get {
                return ResourceManager.GetString("logNoData", resourceCulture);
            }
        }
        
        public static string logNoDataSelected {
            get {
                return ResourceManager.GetString("logNoDataSelected", resourceCulture);
            }
        }
        
        public static string logNoEndChar {
            get {
                return ResourceManager.GetString("logNoEndChar", resourceCulture);
            }
        }
        
        public static string logNoError {
            get {
                return ResourceManager.GetString("logNoError", resourceCulture);
            }
        }
        
        public static string logNoFileReplace {
            get {
                return ResourceManager.GetString("logNoFileReplace", resourceCulture);
            }
        }
        
        public static string logNoJurnalDb {
            get {
                return ResourceManager.GetString("logNoJurnalDb", resourceCulture);
            }
        }
        
        public static string logNoJurnalDbForDate {
            get {
                return ResourceManager.GetString("logNoJurnalDbForDate", resourceCulture);
            }
        }
        
        public static string logNoMeterForReq {
            get {
                return ResourceManager.GetString("logNoMeterForReq", resourceCulture);
            }
        }
        
        public static string logNoMetersFound {
            get {
                return ResourceManager.GetString("logNoMetersFound", resourceCulture);
            }
        }
        
        public static string logNoMultimDb {
            get {
                return ResourceManager.GetString("logNoMultimDb", resourceCulture);
            }
        }
        
        public static string logNoMultimDbForDate {
            get {
                return ResourceManager.GetString("logNoMultimDbForDate", resourceCulture);
            }
        }
        
        public static string logNoProfile {
            get {
                return ResourceManager.GetString("logNoProfile", resourceCulture);
            }
        }
        
        public static string logNoProfileDb {
            get {
                return ResourceManager.GetString("logNoProfileDb", resourceCulture);
            }
        }
        
        public static string logNoProfileForDate {
            get {
                return ResourceManager.GetString("logNoProfileForDate", resourceCulture);
            }
        }
        
        public static string logNoQuality {
            get {
                return ResourceManager.GetString("logNoQuality", resourceCulture);
            }
        }
        
        public static string logNoQualityForDate {
            get {
                return ResourceManager.GetString("logNoQualityForDate", resourceCulture);
            }
        }
        
        public static string logNotConnectBD {
            get {
                return ResourceManager.GetString("logNotConnectBD", resourceCulture);
            }
        }
        
        public static string logNotEnoughDataFider {
            get {
                return ResourceManager.GetString("logNotEnoughDataFider", resourceCulture);
            }
        }
        
        public static string logNotFound {
            get {
                return ResourceManager.GetString("logNotFound", resourceCulture);
            }
        }
        
        public static string logNotFoundFiles {
            get {
                return ResourceManager.GetString("logNotFoundFiles", resourceCulture);
            }
        }
        
        public static string logOfCh {
            get {
                return ResourceManager.GetString("logOfCh", resourceCulture);
            }
        }
        
        public static string logOldFilesReplace {
            get {
                return ResourceManager.GetString("logOldFilesReplace", resourceCulture);
            }
        }
        
        public static string logOpenError {
            get {
                return ResourceManager.GetString("logOpenError", resourceCulture);
            }
        }
        
        public static string logOperationNotSupported {
            get {
                return ResourceManager.GetString("logOperationNotSupported", resourceCulture);
            }
        }
        
        public static string logOprosFinished {
            get {
                return ResourceManager.GetString("logOprosFinished", resourceCulture);
            }
        }
        
        public static string logOVAdd {
            get {
                return ResourceManager.GetString("logOVAdd", resourceCulture);
            }
        }
        
        public static string logOVErrorNoFinde {
            get {
                return ResourceManager.GetString("logOVErrorNoFinde", resourceCulture);
            }
        }
        
        public static string logPacketNotFull {
            get {
                return ResourceManager.GetString("logPacketNotFull", resourceCulture);
            }
        }
        
        public static string logPacketReadError {
            get {
                return ResourceManager.GetString("logPacketReadError", resourceCulture);
            }
        }
        
        public static string logPacketReadTimeout {
            get {
                return ResourceManager.GetString("logPacketReadTimeout", resourceCulture);
            }
        }
        
        public static string logPause {
            get {
                return ResourceManager.GetString("logPause", resourceCulture);
            }
        }
        
        public static string logPikError {
            get {
                return ResourceManager.GetString("logPikError", resourceCulture);
            }
        }
        
        public static string logPikError2 {
            get {
                return ResourceManager.GetString("logPikError2", resourceCulture);
            }
        }
        
        public static string logPikParamError {
            get {
                return ResourceManager.GetString("logPikParamError", resourceCulture);
            }
        }
        
        public static string logPikParamError2 {
            get {
                return ResourceManager.GetString("logPikParamError2", resourceCulture);
            }
        }
        
        public static string logPointStart {
            get {
                return ResourceManager.GetString("logPointStart", resourceCulture);
            }
        }
        
        public static string logPointStopErrors {
            get {
                return ResourceManager.GetString("logPointStopErrors", resourceCulture);
            }
        }
        
        public static string logPointStopNoErrors {
            get {
                return ResourceManager.GetString("logPointStopNoErrors", resourceCulture);
            }
        }
        
        public static string logPointStopNotAll {
            get {
                return ResourceManager.GetString("logPointStopNotAll", resourceCulture);
            }
        }
        
        public static string logPoitStopNotNeed {
            get {
                return ResourceManager.GetString("logPoitStopNotNeed", resourceCulture);
            }
        }
        
        public static string logPPPFinished {
            get {
                return ResourceManager.GetString("logPPPFinished", resourceCulture);
            }
        }
        
        public static string logPPPNotClose {
            get {
                return ResourceManager.GetString("logPPPNotClose", resourceCulture);
            }
        }
        
        public static string logPPPOpenError {
            get {
                return ResourceManager.GetString("logPPPOpenError", resourceCulture);
            }
        }
        
        public static string logPPPStart {
            get {
                return ResourceManager.GetString("logPPPStart", resourceCulture);
            }
        }
        
        public static string logProcessChangeDate {
            get {
                return ResourceManager.GetString("logProcessChangeDate", resourceCulture);
            }
        }
        
        public static string logProcessCreateStr {
            get {
                return ResourceManager.GetString("logProcessCreateStr", resourceCulture);
            }
        }
        
        public static string logProcessGrAbort {
            get {
                return ResourceManager.GetString("logProcessGrAbort", resourceCulture);
            }
        }
        
        public static string logProcessWriteArc {
            get {
                return ResourceManager.GetString("logProcessWriteArc", resourceCulture);
            }
        }
        
        public static string logProcessWriteArc1 {
            get {
                return ResourceManager.GetString("logProcessWriteArc1", resourceCulture);
            }
        }
        
        public static string logProcessWriteArc2 {
            get {
                return ResourceManager.GetString("logProcessWriteArc2", resourceCulture);
            }
        }
        
        public static string logProcFiderData {
            get {
                return ResourceManager.GetString("logProcFiderData", resourceCulture);
            }
        }
        
        public static string logProcFiderDataAbort {
            get {
                return ResourceManager.GetString("logProcFiderDataAbort", resourceCulture);
            }
        }
        
        public static string logRaadMeterConfig {
            get {
                return ResourceManager.GetString("logRaadMeterConfig", resourceCulture);
            }
        }
        
        public static string logReadArchiveFrom {
            get {
                return ResourceManager.GetString("logReadArchiveFrom", resourceCulture);
            }
        }
        
        public static string logReadArchiveNotNeed {
            get {
                return ResourceManager.GetString("logReadArchiveNotNeed", resourceCulture);
            }
        }
        
        public static string logReadAutoreadFrom {
            get {
                return ResourceManager.GetString("logReadAutoreadFrom", resourceCulture);
            }
        }
        
        public static string logReadChannelConfig {
            get {
                return ResourceManager.GetString("logReadChannelConfig", resourceCulture);
            }
        }
        
        public static string logReadCurrent {
            get {
                return ResourceManager.GetString("logReadCurrent", resourceCulture);
            }
        }
        
        public static string logReadCurrentData {
            get {
                return ResourceManager.GetString("logReadCurrentData", resourceCulture);
            }
        }
        
        public static string logReadData {
            get {
                return ResourceManager.GetString("logReadData", resourceCulture);
            }
        }
        
        public static string logReadDataError {
            get {
                return ResourceManager.GetString("logReadDataError", resourceCulture);
            }
        }
        
        public static string logReadDataOverflow {
            get {
                return ResourceManager.GetString("logReadDataOverflow", resourceCulture);
            }
        }
        
        public static string logReadEchoError {
            get {
                return ResourceManager.GetString("logReadEchoError", resourceCulture);
            }
        }
        
        public static string logReadEventsAcFrom {
            get {
                return ResourceManager.GetString("logReadEventsAcFrom", resourceCulture);
            }
        }
        
        public static string logReadHourGr {
            get {
                return ResourceManager.GetString("logReadHourGr", resourceCulture);
            }
        }
        
        public static string logReadInstantFromTo {
            get {
                return ResourceManager.GetString("logReadInstantFromTo", resourceCulture);
            }
        }
        
        public static string logReadMeterParams {
            get {
                return ResourceManager.GetString("logReadMeterParams", resourceCulture);
            }
        }
        
        public static string logReadMultimFrom {
            get {
                return ResourceManager.GetString("logReadMultimFrom", resourceCulture);
            }
        }
        
        public static string logReadnigMonth {
            get {
                return ResourceManager.GetString("logReadnigMonth", resourceCulture);
            }
        }
        
        public static string logReadOV {
            get {
                return ResourceManager.GetString("logReadOV", resourceCulture);
            }
        }
        
        public static string logReadPacketError {
            get {
                return ResourceManager.GetString("logReadPacketError", resourceCulture);
            }
        }
        
        public static string logReadProfileDbFrom {
            get {
                return ResourceManager.GetString("logReadProfileDbFrom", resourceCulture);
            }
        }
        
        public static string logReadProfileError {
            get {
                return ResourceManager.GetString("logReadProfileError", resourceCulture);
            }
        }
        
        public static string logReadProfileFromTo {
            get {
                return ResourceManager.GetString("logReadProfileFromTo", resourceCulture);
            }
        }
        
        public static string logReadRepeat {
            get {
                return ResourceManager.GetString("logReadRepeat", resourceCulture);
            }
        }
        
        public static string logReadResult {
            get {
                return ResourceManager.GetString("logReadResult", resourceCulture);
            }
        }
        
        public static string logRecalcError {
            get {
                return ResourceManager.GetString("logRecalcError", resourceCulture);
            }
        }
        
        public static string logReceiveMaket {
            get {
                return ResourceManager.GetString("logReceiveMaket", resourceCulture);
            }
        }
        
        public static string logReconectSuccess {
            get {
                return ResourceManager.GetString("logReconectSuccess", resourceCulture);
            }
        }
        
        public static string logReconectTry {
            get {
                return ResourceManager.GetString("logReconectTry", resourceCulture);
            }
        }
        
        public static string logReqEventLog {
            get {
                return ResourceManager.GetString("logReqEventLog", resourceCulture);
            }
        }
        
        public static string logRequestAbort {
            get {
                return ResourceManager.GetString("logRequestAbort", resourceCulture);
            }
        }
        
        public static string logRequestAborted {
            get {
                return ResourceManager.GetString("logRequestAborted", resourceCulture);
            }
        }
        
        public static string logRequestArchiveForDate {
            get {
                return ResourceManager.GetString("logRequestArchiveForDate", resourceCulture);
            }
        }
        
        public static string logRequestBlackZone {
            get {
                return ResourceManager.GetString("logRequestBlackZone", resourceCulture);
            }
        }
        
        public static string logRequestBlackZone2 {
            get {
                return ResourceManager.GetString("logRequestBlackZone2", resourceCulture);
            }
        }
        
        public static string logRequestCollectDev {
            get {
                return ResourceManager.GetString("logRequestCollectDev", resourceCulture);
            }
        }
        
        public static string logRequestCriticalError {
            get {
                return ResourceManager.GetString("logRequestCriticalError", resourceCulture);
            }
        }
        
        public static string logRequestCurrentConsumption {
            get {
                return ResourceManager.GetString("logRequestCurrentConsumption", resourceCulture);
            }
        }
        
        public static string logRequestDB {
            get {
                return ResourceManager.GetString("logRequestDB", resourceCulture);
            }
        }
        
        public static string logRequestDevice {
            get {
                return ResourceManager.GetString("logRequestDevice", resourceCulture);
            }
        }
        
        public static string logRequestEnd {
            get {
                return ResourceManager.GetString("logRequestEnd", resourceCulture);
            }
        }
        
        public static string logRequestErrors {
            get {
                return ResourceManager.GetString("logRequestErrors", resourceCulture);
            }
        }
        
        public static string logRequestMeter {
            get {
                return ResourceManager.GetString("logRequestMeter", resourceCulture);
            }
        }
        
        public static string logRequestNoData {
            get {
                return ResourceManager.GetString("logRequestNoData", resourceCulture);
            }
        }
        
        public static string logRequestNotFullData {
            get {
                return ResourceManager.GetString("logRequestNotFullData", resourceCulture);
            }
        }
        
        public static string logRequestNotNeed {
            get {
                return ResourceManager.GetString("logRequestNotNeed", resourceCulture);
            }
        }
        
        public static string logRequestSuccess {
            get {
                return ResourceManager.GetString("logRequestSuccess", resourceCulture);
            }
        }
        
        public static string logRequestSync {
            get {
                return ResourceManager.GetString("logRequestSync", resourceCulture);
            }
        }
        
        public static string logRequestSyncInfo {
            get {
                return ResourceManager.GetString("logRequestSyncInfo", resourceCulture);
            }
        }
        
        public static string logRequestSyncInfoZone {
            get {
                return ResourceManager.GetString("logRequestSyncInfoZone", resourceCulture);
            }
        }
        
        public static string logRequestThreadEnd {
            get {
                return ResourceManager.GetString("logRequestThreadEnd", resourceCulture);
            }
        }
        
        public static string logRequestUspd {
            get {
                return ResourceManager.GetString("logRequestUspd", resourceCulture);
            }
        }
        
        public static string logRoundGrAbort {
            get {
                return ResourceManager.GetString("logRoundGrAbort", resourceCulture);
            }
        }
        
        public static string logRoundGroup {
            get {
                return ResourceManager.GetString("logRoundGroup", resourceCulture);
            }
        }
        
        public static string logRun {
            get {
                return ResourceManager.GetString("logRun", resourceCulture);
            }
        }
        
        public static string logRunProgramVersion {
            get {
                return ResourceManager.GetString("logRunProgramVersion", resourceCulture);
            }
        }
        
        public static string logScriptCalc {
            get {
                return ResourceManager.GetString("logScriptCalc", resourceCulture);
            }
        }
        
        public static string logScriptCalcError {
            get {
                return ResourceManager.GetString("logScriptCalcError", resourceCulture);
            }
        }
        
        public static string logSelectData {
            get {
                return ResourceManager.GetString("logSelectData", resourceCulture);
            }
        }
        
        public static string logSelectedForAdd {
            get {
                return ResourceManager.GetString("logSelectedForAdd", resourceCulture);
            }
        }
        
        public static string logSendTask {
            get {
                return ResourceManager.GetString("logSendTask", resourceCulture);
            }
        }
        
        public static string logSerialMismatch {
            get {
                return ResourceManager.GetString("logSerialMismatch", resourceCulture);
            }
        }
        
        public static string logServer {
            get {
                return ResourceManager.GetString("logServer", resourceCulture);
            }
        }
        
        public static string logServerError {
            get {
                return ResourceManager.GetString("logServerError", resourceCulture);
            }
        }
        
        public static string logServiceKeyTimeNo {
            get {
                return ResourceManager.GetString("logServiceKeyTimeNo", resourceCulture);
            }
        }
        
        public static string logServiceStop {
            get {
                return ResourceManager.GetString("logServiceStop", resourceCulture);
            }
        }
        
        public static string logSetMask {
            get {
                return ResourceManager.GetString("logSetMask", resourceCulture);
            }
        }
        
        public static string logSetMeterTime {
            get {
                return ResourceManager.GetString("logSetMeterTime", resourceCulture);
            }
        }
        
        public static string logSetMeterTimeOK {
            get {
                return ResourceManager.GetString("logSetMeterTimeOK", resourceCulture);
            }
        }
        
        public static string logSetTime2 {
            get {
                return ResourceManager.GetString("logSetTime2", resourceCulture);
            }
        }
        
        public static string logSetTimeNotNeed {
            get {
                return ResourceManager.GetString("logSetTimeNotNeed", resourceCulture);
            }
        }
        
        public static string logShortPacketError {
            get {
                return ResourceManager.GetString("logShortPacketError", resourceCulture);
            }
        }
        
        public static string logSignalLevelGetError {
            get {
                return ResourceManager.GetString("logSignalLevelGetError", resourceCulture);
            }
        }
        
        public static string logSignalLevelResult {
            get {
                return ResourceManager.GetString("logSignalLevelResult", resourceCulture);
            }
        }
        
        public static string logStop {
            get {
                return ResourceManager.GetString("logStop", resourceCulture);
            }
        }
        
        public static string logTimeDayDiff {
            get {
                return ResourceManager.GetString("logTimeDayDiff", resourceCulture);
            }
        }
        
        public static string logTimeDiff {
            get {
                return ResourceManager.GetString("logTimeDiff", resourceCulture);
            }
        }
        
        public static string logTimeDiffGreater {
            get {
                return ResourceManager.GetString("logTimeDiffGreater", resourceCulture);
            }
        }
        
        public static string logTimeDiffGreater2 {
            get {
                return ResourceManager.GetString("logTimeDiffGreater2", resourceCulture);
            }
        }
        
        public static string logTimeDiffMax {
            get {
                return ResourceManager.GetString("logTimeDiffMax", resourceCulture);
            }
        }
        
        public static string logTimeOnDevice {
            get {
                return ResourceManager.GetString("logTimeOnDevice", resourceCulture);
            }
        }
        
        public static string logTimeOnMeter {
            get {
                return ResourceManager.GetString("logTimeOnMeter", resourceCulture);
            }
        }
        
        public static string logTimeOnMeterZone {
            get {
                return ResourceManager.GetString("logTimeOnMeterZone", resourceCulture);
            }
        }
        
        public static string logTimeOnUspd {
            get {
                return ResourceManager.GetString("logTimeOnUspd", resourceCulture);
            }
        }
        
        public static string logUnknownMeterType {
            get {
                return ResourceManager.GetString("logUnknownMeterType", resourceCulture);
            }
        }
        
        public static string logUnknownPacketType {
            get {
                return ResourceManager.GetString("logUnknownPacketType", resourceCulture);
            }
        }
        
        public static string logUnknownRemoteCmd {
            get {
                return ResourceManager.GetString("logUnknownRemoteCmd", resourceCulture);
            }
        }
        
        public static string logUpdateCalcGroup {
            get {
                return ResourceManager.GetString("logUpdateCalcGroup", resourceCulture);
            }
        }
        
        public static string logUpdateComplete {
            get {
                return ResourceManager.GetString("logUpdateComplete", resourceCulture);
            }
        }
        
        public static string logUpdateEnable {
            get {
                return ResourceManager.GetString("logUpdateEnable", resourceCulture);
            }
        }
        
        public static string logUpdateError {
            get {
                return ResourceManager.GetString("logUpdateError", resourceCulture);
            }
        }
        
        public static string logUpdateFileNotFound {
            get {
                return ResourceManager.GetString("logUpdateFileNotFound", resourceCulture);
            }
        }
        
        public static string logUpdateNoVersionFile {
            get {
                return ResourceManager.GetString("logUpdateNoVersionFile", resourceCulture);
            }
        }
        
        public static string logUpdatePeriod {
            get {
                return ResourceManager.GetString("logUpdatePeriod", resourceCulture);
            }
        }
        
        public static string logUpdateServ {
            get {
                return ResourceManager.GetString("logUpdateServ", resourceCulture);
            }
        }
        
        public static string logUpdateStart {
            get {
                return ResourceManager.GetString("logUpdateStart", resourceCulture);
            }
        }
        
        public static string logUseReserve2 {
            get {
                return ResourceManager.GetString("logUseReserve2", resourceCulture);
            }
        }
        
        public static string logUserLogin {
            get {
                return ResourceManager.GetString("logUserLogin", resourceCulture);
            }
        }
        
        public static string logUserLogout {
            get {
                return ResourceManager.GetString("logUserLogout", resourceCulture);
            }
        }
        
        public static string logUspdConnectError {
            get {
                return ResourceManager.GetString("logUspdConnectError", resourceCulture);
            }
        }
        
        public static string logUSPDListEmpty {
            get {
                return ResourceManager.GetString("logUSPDListEmpty", resourceCulture);
            }
        }
        
        public static string logUspdNoData {
            get {
                return ResourceManager.GetString("logUspdNoData", resourceCulture);
            }
        }
        
        public static string logUspdOrMeterTime {
            get {
                return ResourceManager.GetString("logUspdOrMeterTime", resourceCulture);
            }
        }
        
        public static string logUspdRequestBaseUpdateCrc {
            get {
                return ResourceManager.GetString("logUspdRequestBaseUpdateCrc", resourceCulture);
            }
        }
        
        public static string logUspdRequestBaseUpdateError {
            get {
                return ResourceManager.GetString("logUspdRequestBaseUpdateError", resourceCulture);
            }
        }
        
        public static string logUspdRequestBaseUpdateSuccess {
            get {
                return ResourceManager.GetString("logUspdRequestBaseUpdateSuccess", resourceCulture);
            }
        }
        
        public static string logUspdRequestBaseVersion {
            get {
                return ResourceManager.GetString("logUspdRequestBaseVersion", resourceCulture);
            }
        }
        
        public static string logUspdRequestBaseVersionError1 {
            get {
                return ResourceManager.GetString("logUspdRequestBaseVersionError1", resourceCulture);
            }
        }
        
        public static string logUspdRequestBaseVersionError2 {
            get {
                return ResourceManager.GetString("logUspdRequestBaseVersionError2", resourceCulture);
            }
        }
        
        public static string logUspdRequestBaseVersionSuccess {
            get {
                return ResourceManager.GetString("logUspdRequestBaseVersionSuccess", resourceCulture);
            }
        }
        
        public static string logUspdRequestDataRead {
            get {
                return ResourceManager.GetString("logUspdRequestDataRead", resourceCulture);
            }
        }
        
        public static string logUspdRequestEnd {
            get {
                return ResourceManager.GetString("logUspdRequestEnd", resourceCulture);
            }
        }
        
        public static string logUspdRequestExecSqls {
            get {
                return ResourceManager.GetString("logUspdRequestExecSqls", resourceCulture);
            }
        }
        
        public static string logUspdRequestExecSqlsError {
            get {
                return ResourceManager.GetString("logUspdRequestExecSqlsError", resourceCulture);
            }
        }
        
        public static string logUspdRequestFail {
            get {
                return ResourceManager.GetString("logUspdRequestFail", resourceCulture);
            }
        }
        
        public static string logUspdRequestGetIntervalError {
            get {
                return ResourceManager.GetString("logUspdRequestGetIntervalError", resourceCulture);
            }
        }
        
        public static string logUspdRequestIntervalError {
            get {
                return ResourceManager.GetString("logUspdRequestIntervalError", resourceCulture);
            }
        }
        
        public static string logUspdRequestMeterNoData {
            get {
                return ResourceManager.GetString("logUspdRequestMeterNoData", resourceCulture);
            }
        }
        
        public static string logUspdRequestNeedUpdate {
            get {
                return ResourceManager.GetString("logUspdRequestNeedUpdate", resourceCulture);
            }
        }
        
        public static string logUspdRequestNoData {
            get {
                return ResourceManager.GetString("logUspdRequestNoData", resourceCulture);
            }
        }
        
        public static string logUspdRequestNoNeedUpdate {
            get {
                return ResourceManager.GetString("logUspdRequestNoNeedUpdate", resourceCulture);
            }
        }
        
        public static string logUspdRequestReadMeter {
            get {
                return ResourceManager.GetString("logUspdRequestReadMeter", resourceCulture);
            }
        }
        
        public static string logUspdRequestSync {
            get {
                return ResourceManager.GetString("logUspdRequestSync", resourceCulture);
            }
        }
        
        public static string logUspdRequestSyncDisabled {
            get {
                return ResourceManager.GetString("logUspdRequestSyncDisabled", resourceCulture);
            }
        }
        
        public static string logUspdRequestSyncError {
            get {
                return ResourceManager.GetString("logUspdRequestSyncError", resourceCulture);
            }
        }
        
        public static string logUspdRequestSyncError1 {
            get {
                return ResourceManager.GetString("logUspdRequestSyncError1", resourceCulture);
            }
        }
        
        public static string logUspdRequestSyncNotNeed {
            get {
                return ResourceManager.GetString("logUspdRequestSyncNotNeed", resourceCulture);
            }
        }
        
        public static string logUspdRequestSyncSuccess {
            get {
                return ResourceManager.GetString("logUspdRequestSyncSuccess", resourceCulture);
            }
        }
        
        public static string logUspdRequestTime {
            get {
                return ResourceManager.GetString("logUspdRequestTime", resourceCulture);
            }
        }
        
        public static string logUspdRequestTimeReadError {
            get {
                return ResourceManager.GetString("logUspdRequestTimeReadError", resourceCulture);
            }
        }
        
        public static string logUspdRequestUpdateBase {
            get {
                return ResourceManager.GetString("logUspdRequestUpdateBase", resourceCulture);
            }
        }
        
        public static string logUspdRequestUpdateBaseError {
            get {
                return ResourceManager.GetString("logUspdRequestUpdateBaseError", resourceCulture);
            }
        }
        
        public static string logUspdRequestUpdateBaseInfo {
            get {
                return ResourceManager.GetString("logUspdRequestUpdateBaseInfo", resourceCulture);
            }
        }
        
        public static string logUspdRequestUpdateDisable {
            get {
                return ResourceManager.GetString("logUspdRequestUpdateDisable", resourceCulture);
            }
        }
        
        public static string logUspdRequestVersion {
            get {
                return ResourceManager.GetString("logUspdRequestVersion", resourceCulture);
            }
        }
        
        public static string logUspdWrongPacket {
            get {
                return ResourceManager.GetString("logUspdWrongPacket", resourceCulture);
            }
        }
        
        public static string logVariomodCommutationError {
            get {
                return ResourceManager.GetString("logVariomodCommutationError", resourceCulture);
            }
        }
        
        public static string logVariomodError {
            get {
                return ResourceManager.GetString("logVariomodError", resourceCulture);
            }
        }
        
        public static string logVariomodSelect {
            get {
                return ResourceManager.GetString("logVariomodSelect", resourceCulture);
            }
        }
        
        public static string logVersInfo {
            get {
                return ResourceManager.GetString("logVersInfo", resourceCulture);
            }
        }
        
        public static string logVersion {
            get {
                return ResourceManager.GetString("logVersion", resourceCulture);
            }
        }
        
        public static string logVersionDB {
            get {
                return ResourceManager.GetString("logVersionDB", resourceCulture);
            }
        }
        
        public static string logWaitConnect {
            get {
                return ResourceManager.GetString("logWaitConnect", resourceCulture);
            }
        }
        
        public static string logWaiting104 {
            get {
                return ResourceManager.GetString("logWaiting104", resourceCulture);
            }
        }
        
        public static string logWrongCommonAsduAdress {
            get {
                return ResourceManager.GetString("logWrongCommonAsduAdress", resourceCulture);
            }
        }
        
        public static string logZeroBytesRecieved {
            get {
                return ResourceManager.GetString("logZeroBytesRecieved", resourceCulture);
            }
        }
        
        public static string lorSendNewTask {
            get {
                return ResourceManager.GetString("lorSendNewTask", resourceCulture);
            }
        }
        
        public static string LSer {
            get {
                return ResourceManager.GetString("LSer", resourceCulture);
            }
        }
        
        public static string lSerBill {
            get {
                return ResourceManager.GetString("lSerBill", resourceCulture);
            }
        }
        
        public static string lShift {
            get {
                return ResourceManager.GetString("lShift", resourceCulture);
            }
        }
        
        public static string mAllOverall {
            get {
                return ResourceManager.GetString("mAllOverall", resourceCulture);
            }
        }
        
        public static string mAttention {
            get {
                return ResourceManager.GetString("mAttention", resourceCulture);
            }
        }
        
        public static string mCantCreateSetupForm {
            get {
                return ResourceManager.GetString("mCantCreateSetupForm", resourceCulture);
            }
        }
        
        public static string mCantDelData {
            get {
                return ResourceManager.GetString("mCantDelData", resourceCulture);
            }
        }
        
        public static string mCantDelDataFix {
            get {
                return ResourceManager.GetString("mCantDelDataFix", resourceCulture);
            }
        }
        
        public static string mComDelCalc2 {
            get {
                return ResourceManager.GetString("mComDelCalc2", resourceCulture);
            }
        }
        
        public static string mComDelMeter2 {
            get {
                return ResourceManager.GetString("mComDelMeter2", resourceCulture);
            }
        }
        
        public static string mConfirm {
            get {
                return ResourceManager.GetString("mConfirm", resourceCulture);
            }
        }
        
        public static string mConfQuitQ {
            get {
                return ResourceManager.GetString("mConfQuitQ", resourceCulture);
            }
        }
        
        public static string mDelPeriodErr {
            get {
                return ResourceManager.GetString("mDelPeriodErr", resourceCulture);
            }
        }
        
        public static string mDelScript {
            get {
                return ResourceManager.GetString("mDelScript", resourceCulture);
            }
        }
        
        public static string mDelScriptQuestion {
            get {
                return ResourceManager.GetString("mDelScriptQuestion", resourceCulture);
            }
        }
        
        public static string mDelSwitch {
            get {
                return ResourceManager.GetString("mDelSwitch", resourceCulture);
            }
        }
        
        public static string mDelSwitchPeriod {
            get {
                return ResourceManager.GetString("mDelSwitchPeriod", resourceCulture);
            }
        }
        
        public static string mDiffIntCountErr {
            get {
                return ResourceManager.GetString("mDiffIntCountErr", resourceCulture);
            }
        }
        
        public static string mECUpdate {
            get {
                return ResourceManager.GetString("mECUpdate", resourceCulture);
            }
        }
        
        public static string mEICCodeError {
            get {
                return ResourceManager.GetString("mEICCodeError", resourceCulture);
            }
        }
        
        public static string mEnterChannle {
            get {
                return ResourceManager.GetString("mEnterChannle", resourceCulture);
            }
        }
        
        public static string mEnterName {
            get {
                return ResourceManager.GetString("mEnterName", resourceCulture);
            }
        }
        
        public static string mEnterNpp {
            get {
                return ResourceManager.GetString("mEnterNpp", resourceCulture);
            }
        }
        
        public static string mErrorConnectToDB {
            get {
                return ResourceManager.GetString("mErrorConnectToDB", resourceCulture);
            }
        }
        
        public static string mErrRemoteReqInit {
            get {
                return ResourceManager.GetString("mErrRemoteReqInit", resourceCulture);
            }
        }
        
        public static string mErrTaskData {
            get {
                return ResourceManager.GetString("mErrTaskData", resourceCulture);
            }
        }
        
        public static string mesOneParamAllowed {
            get {
                return ResourceManager.GetString("mesOneParamAllowed", resourceCulture);
            }
        }
        
        public static string meterSerial {
            get {
                return ResourceManager.GetString("meterSerial", resourceCulture);
            }
        }
        
        public static string meterSerialDt {
            get {
                return ResourceManager.GetString("meterSerialDt", resourceCulture);
            }
        }
        
        public static string meterType {
            get {
                return ResourceManager.GetString("meterType", resourceCulture);
            }
        }
        
        public static string meterTypeDt {
            get {
                return ResourceManager.GetString("meterTypeDt", resourceCulture);
            }
        }
        
        public static string meterTypeName {
            get {
                return ResourceManager.GetString("meterTypeName", resourceCulture);
            }
        }
        
        public static string meterTypeNameDt {
            get {
                return ResourceManager.GetString("meterTypeNameDt", resourceCulture);
            }
        }
        
        public static string mFiderParamsChanged {
            get {
                return ResourceManager.GetString("mFiderParamsChanged", resourceCulture);
            }
        }
        
        public static string mFidPastErr {
            get {
                return ResourceManager.GetString("mFidPastErr", resourceCulture);
            }
        }
        
        public static string mFidRefreshErr {
            get {
                return ResourceManager.GetString("mFidRefreshErr", resourceCulture);
            }
        }
        
        public static string mGridAvg {
            get {
                return ResourceManager.GetString("mGridAvg", resourceCulture);
            }
        }
        
        public static string mGridMax {
            get {
                return ResourceManager.GetString("mGridMax", resourceCulture);
            }
        }
        
        public static string mGridMin {
            get {
                return ResourceManager.GetString("mGridMin", resourceCulture);
            }
        }
        
        public static string mKTchanged {
            get {
                return ResourceManager.GetString("mKTchanged", resourceCulture);
            }
        }
        
        public static string mLoadL {
            get {
                return ResourceManager.GetString("mLoadL", resourceCulture);
            }
        }
        
        public static string mnAbout {
            get {
                return ResourceManager.GetString("mnAbout", resourceCulture);
            }
        }
        
        public static string mnAddGroup {
            get {
                return ResourceManager.GetString("mnAddGroup", resourceCulture);
            }
        }
        
        public static string mnAddMeter {
            get {
                return ResourceManager.GetString("mnAddMeter", resourceCulture);
            }
        }
        
        public static string mnAddMeterErr {
            get {
                return ResourceManager.GetString("mnAddMeterErr", resourceCulture);
            }
        }
        
        public static string mnAppLang {
            get {
                return ResourceManager.GetString("mnAppLang", resourceCulture);
            }
        }
        
        public static string mnArrangeIcons {
            get {
                return ResourceManager.GetString("mnArrangeIcons", resourceCulture);
            }
        }
        
        public static string mnCascade {
            get {
                return ResourceManager.GetString("mnCascade", resourceCulture);
            }
        }
        
        public static string mnCloseAll {
            get {
                return ResourceManager.GetString("mnCloseAll", resourceCulture);
            }
        }
        
        public static string mnCollapseAll {
            get {
                return ResourceManager.GetString("mnCollapseAll", resourceCulture);
            }
        }
        
        public static string mnConfig {
            get {
                return ResourceManager.GetString("mnConfig", resourceCulture);
            }
        }
        
        public static string mnCountDir {
            get {
                return ResourceManager.GetString("mnCountDir", resourceCulture);
            }
        }
        
        public static string mnCreate {
            get {
                return ResourceManager.GetString("mnCreate", resourceCulture);
            }
        }
        
        public static string mnData {
            get {
                return ResourceManager.GetString("mnData", resourceCulture);
            }
        }
        
        public static string mnDataAnalysis {
            get {
                return ResourceManager.GetString("mnDataAnalysis", resourceCulture);
            }
        }
        
        public static string mnDataHalfpeak {
            get {
                return ResourceManager.GetString("mnDataHalfpeak", resourceCulture);
            }
        }
        
        public static string mnDataHalfpeak2 {
            get {
                return ResourceManager.GetString("mnDataHalfpeak2", resourceCulture);
            }
        }
        
        public static string mnDataNight {
            get {
                return ResourceManager.GetString("mnDataNight", resourceCulture);
            }
        }
        
        public static string mnDataNight2 {
            get {
                return ResourceManager.GetString("mnDataNight2", resourceCulture);
            }
        }
        
        public static string mnDataPeak {
            get {
                return ResourceManager.GetString("mnDataPeak", resourceCulture);
            }
        }
        
        public static string mnDataPeak2 {
            get {
                return ResourceManager.GetString("mnDataPeak2", resourceCulture);
            }
        }
        
        public static string mnDelGroup {
            get {
                return ResourceManager.GetString("mnDelGroup", resourceCulture);
            }
        }
        
        public static string mnEditGroup {
            get {
                return ResourceManager.GetString("mnEditGroup", resourceCulture);
            }
        }
        
        public static string mnEndDate {
            get {
                return ResourceManager.GetString("mnEndDate", resourceCulture);
            }
        }
        
        public static string mnEnLang {
            get {
                return ResourceManager.GetString("mnEnLang", resourceCulture);
            }
        }
        
        public static string mnExcelExport {
            get {
                return ResourceManager.GetString("mnExcelExport", resourceCulture);
            }
        }
        
        public static string mnExit {
            get {
                return ResourceManager.GetString("mnExit", resourceCulture);
            }
        }
        
        public static string mnFile1 {
            get {
                return ResourceManager.GetString("mnFile1", resourceCulture);
            }
        }
        
        public static string mnFirma {
            get {
                return ResourceManager.GetString("mnFirma", resourceCulture);
            }
        }
        
        public static string mnGeneral {
            get {
                return ResourceManager.GetString("mnGeneral", resourceCulture);
            }
        }
        
        public static string mnGistogram {
            get {
                return ResourceManager.GetString("mnGistogram", resourceCulture);
            }
        }
        
        public static string mnHelp {
            get {
                return ResourceManager.GetString("mnHelp", resourceCulture);
            }
        }
        
        public static string mnLimits {
            get {
                return ResourceManager.GetString("mnLimits", resourceCulture);
            }
        }
        
        public static string mnNewWind {
            get {
                return ResourceManager.GetString("mnNewWind", resourceCulture);
            }
        }
        
        public static string mNoResults {
            get {
                return ResourceManager.GetString("mNoResults", resourceCulture);
            }
        }
        
        public static string mNotEnoughRight {
            get {
                return ResourceManager.GetString("mNotEnoughRight", resourceCulture);
            }
        }
        
        public static string mnPlain {
            get {
                return ResourceManager.GetString("mnPlain", resourceCulture);
            }
        }
        
        public static string mnRuLang {
            get {
                return ResourceManager.GetString("mnRuLang", resourceCulture);
            }
        }
        
        public static string mnSmoothing {
            get {
                return ResourceManager.GetString("mnSmoothing", resourceCulture);
            }
        }
        
        public static string mnSP {
            get {
                return ResourceManager.GetString("mnSP", resourceCulture);
            }
        }
        
        public static string mnSPSchet {
            get {
                return ResourceManager.GetString("mnSPSchet", resourceCulture);
            }
        }
        
        public static string mnStartDate {
            get {
                return ResourceManager.GetString("mnStartDate", resourceCulture);
            }
        }
        
        public static string mnTileHorizontal {
            get {
                return ResourceManager.GetString("mnTileHorizontal", resourceCulture);
            }
        }
        
        public static string mnTileVertical {
            get {
                return ResourceManager.GetString("mnTileVertical", resourceCulture);
            }
        }
        
        public static string mnTools {
            get {
                return ResourceManager.GetString("mnTools", resourceCulture);
            }
        }
        
        public static string mnUkLang {
            get {
                return ResourceManager.GetString("mnUkLang", resourceCulture);
            }
        }
        
        public static string mnWindows {
            get {
                return ResourceManager.GetString("mnWindows", resourceCulture);
            }
        }
        
        public static string mnZoneSut {
            get {
                return ResourceManager.GetString("mnZoneSut", resourceCulture);
            }
        }
        
        public static string more30daysAgo {
            get {
                return ResourceManager.GetString("more30daysAgo", resourceCulture);
            }
        }
        
        public static string mPasswordIncorrect {
            get {
                return ResourceManager.GetString("mPasswordIncorrect", resourceCulture);
            }
        }
        
        public static string mPowerL {
            get {
                return ResourceManager.GetString("mPowerL", resourceCulture);
            }
        }
        
        public static string mRecalcComplete {
            get {
                return ResourceManager.GetString("mRecalcComplete", resourceCulture);
            }
        }
        
        public static string mRemoveDateData {
            get {
                return ResourceManager.GetString("mRemoveDateData", resourceCulture);
            }
        }
        
        public static string mReportNotFound {
            get {
                return ResourceManager.GetString("mReportNotFound", resourceCulture);
            }
        }
        
        public static string mSaveScriptError {
            get {
                return ResourceManager.GetString("mSaveScriptError", resourceCulture);
            }
        }
        
        public static string mSavingError {
            get {
                return ResourceManager.GetString("mSavingError", resourceCulture);
            }
        }
        
        public static string mScriptVocab {
            get {
                return ResourceManager.GetString("mScriptVocab", resourceCulture);
            }
        }
        
        public static string msgArcRecordFound {
            get {
                return ResourceManager.GetString("msgArcRecordFound", resourceCulture);
            }
        }
        
        public static string msgAttTaskStop {
            get {
                return ResourceManager.GetString("msgAttTaskStop", resourceCulture);
            }
        }
        
        public static string msgConfDelDataCalc {
            get {
                return ResourceManager.GetString("msgConfDelDataCalc", resourceCulture);
            }
        }
        
        public static string msgConfDelDataCalc2 {
            get {
                return ResourceManager.GetString("msgConfDelDataCalc2", resourceCulture);
            }
        }
        
        public static string msgConfDelDataMeter {
            get {
                return ResourceManager.GetString("msgConfDelDataMeter", resourceCulture);
            }
        }
        
        public static string msgConfDelDataMeter2 {
            get {
                return ResourceManager.GetString("msgConfDelDataMeter2", resourceCulture);
            }
        }
        
        public static string msgGlobalCount {
            get {
                return ResourceManager.GetString("msgGlobalCount", resourceCulture);
            }
        }
        
        public static string msgNotFoundFile {
            get {
                return ResourceManager.GetString("msgNotFoundFile", resourceCulture);
            }
        }
        
        public static string msgNumberMask {
            get {
                return ResourceManager.GetString("msgNumberMask", resourceCulture);
            }
        }
        
        public static string msgSwitchKtp {
            get {
                return ResourceManager.GetString("msgSwitchKtp", resourceCulture);
            }
        }
        
        public static string mSwitchChange {
            get {
                return ResourceManager.GetString("mSwitchChange", resourceCulture);
            }
        }
        
        public static string mTableEditorErr {
            get {
                return ResourceManager.GetString("mTableEditorErr", resourceCulture);
            }
        }
        
        public static string mToLongPeriod {
            get {
                return ResourceManager.GetString("mToLongPeriod", resourceCulture);
            }
        }
        
        public static string mTryOnesMore {
            get {
                return ResourceManager.GetString("mTryOnesMore", resourceCulture);
            }
        }
        
        public static string mUpdateAvailable {
            get {
                return ResourceManager.GetString("mUpdateAvailable", resourceCulture);
            }
        }
        
        public static string mUserAppDisabled {
            get {
                return ResourceManager.GetString("mUserAppDisabled", resourceCulture);
            }
        }
        
        public static string mUserNotFound {
            get {
                return ResourceManager.GetString("mUserNotFound", resourceCulture);
            }
        }
        
        public static string mUserWasBlocked {
            get {
                return ResourceManager.GetString("mUserWasBlocked", resourceCulture);
            }
        }
        
        public static string mUserWasClosed {
            get {
                return ResourceManager.GetString("mUserWasClosed", resourceCulture);
            }
        }
        
        public static string MVt {
            get {
                return ResourceManager.GetString("MVt", resourceCulture);
            }
        }
        
        public static string mWrongNumberFormat {
            get {
                return ResourceManager.GetString("mWrongNumberFormat", resourceCulture);
            }
        }
        
        public static string pAutoread {
            get {
                return ResourceManager.GetString("pAutoread", resourceCulture);
            }
        }
        
        public static string pConsumption {
            get {
                return ResourceManager.GetString("pConsumption", resourceCulture);
            }
        }
        
        public static string pConsumption60 {
            get {
                return ResourceManager.GetString("pConsumption60", resourceCulture);
            }
        }
        
        public static string pElemCount {
            get {
                return ResourceManager.GetString("pElemCount", resourceCulture);
            }
        }
        
        public static string pEventGostCode {
            get {
                return ResourceManager.GetString("pEventGostCode", resourceCulture);
            }
        }
        
        public static string pEventInList {
            get {
                return ResourceManager.GetString("pEventInList", resourceCulture);
            }
        }
        
        public static string pEventsCount {
            get {
                return ResourceManager.GetString("pEventsCount", resourceCulture);
            }
        }
        
        public static string pfiA {
            get {
                return ResourceManager.GetString("pfiA", resourceCulture);
            }
        }
        
        public static string pfiB {
            get {
                return ResourceManager.GetString("pfiB", resourceCulture);
            }
        }
        
        public static string pfiC {
            get {
                return ResourceManager.GetString("pfiC", resourceCulture);
            }
        }
        
        public static string pGetDate {
            get {
                return ResourceManager.GetString("pGetDate", resourceCulture);
            }
        }
        
        public static string pIa {
            get {
                return ResourceManager.GetString("pIa", resourceCulture);
            }
        }
        
        public static string pIb {
            get {
                return ResourceManager.GetString("pIb", resourceCulture);
            }
        }
        
        public static string pIc {
            get {
                return ResourceManager.GetString("pIc", resourceCulture);
            }
        }
        
        public static string pKT {
            get {
                return ResourceManager.GetString("pKT", resourceCulture);
            }
        }
        
        public static string pKU {
            get {
                return ResourceManager.GetString("pKU", resourceCulture);
            }
        }
        
        public static string pMeterNextCheckDate {
            get {
                return ResourceManager.GetString("pMeterNextCheckDate", resourceCulture);
            }
        }
        
        public static string pMeterParam {
            get {
                return ResourceManager.GetString("pMeterParam", resourceCulture);
            }
        }
        
        public static string pmnEditMeter {
            get {
                return ResourceManager.GetString("pmnEditMeter", resourceCulture);
            }
        }
        
        public static string pmnEditRequestPoint {
            get {
                return ResourceManager.GetString("pmnEditRequestPoint", resourceCulture);
            }
        }
        
        public static string pmnShowAllSostav {
            get {
                return ResourceManager.GetString("pmnShowAllSostav", resourceCulture);
            }
        }
        
        public static string pmnShowData {
            get {
                return ResourceManager.GetString("pmnShowData", resourceCulture);
            }
        }
        
        public static string pmnShowLog {
            get {
                return ResourceManager.GetString("pmnShowLog", resourceCulture);
            }
        }
        
        public static string pmnShowSostav {
            get {
                return ResourceManager.GetString("pmnShowSostav", resourceCulture);
            }
        }
        
        public static string pModbusWrite {
            get {
                return ResourceManager.GetString("pModbusWrite", resourceCulture);
            }
        }
        
        public static string pNodeParam {
            get {
                return ResourceManager.GetString("pNodeParam", resourceCulture);
            }
        }
        
        public static string pNow {
            get {
                return ResourceManager.GetString("pNow", resourceCulture);
            }
        }
        
        public static string pPower {
            get {
                return ResourceManager.GetString("pPower", resourceCulture);
            }
        }
        
        public static string pPowerLimit {
            get {
                return ResourceManager.GetString("pPowerLimit", resourceCulture);
            }
        }
        
        public static string pPrevPower {
            get {
                return ResourceManager.GetString("pPrevPower", resourceCulture);
            }
        }
        
        public static string pQParam {
            get {
                return ResourceManager.GetString("pQParam", resourceCulture);
            }
        }
        
        public static string pQParamD {
            get {
                return ResourceManager.GetString("pQParamD", resourceCulture);
            }
        }
        
        public static string pSecFromLastPool {
            get {
                return ResourceManager.GetString("pSecFromLastPool", resourceCulture);
            }
        }
        
        public static string pToday {
            get {
                return ResourceManager.GetString("pToday", resourceCulture);
            }
        }
        
        public static string pUa {
            get {
                return ResourceManager.GetString("pUa", resourceCulture);
            }
        }
        
        public static string pUb {
            get {
                return ResourceManager.GetString("pUb", resourceCulture);
            }
        }
        
        public static string pUc {
            get {
                return ResourceManager.GetString("pUc", resourceCulture);
            }
        }
        
        public static string rb30min {
            get {
                return ResourceManager.GetString("rb30min", resourceCulture);
            }
        }
        
        public static string rb60min {
            get {
                return ResourceManager.GetString("rb60min", resourceCulture);
            }
        }
        
        public static string rbRegular {
            get {
                return ResourceManager.GetString("rbRegular", resourceCulture);
            }
        }
        
        public static string rbTech {
            get {
                return ResourceManager.GetString("rbTech", resourceCulture);
            }
        }
        
        public static string RCodeAutoData {
            get {
                return ResourceManager.GetString("RCodeAutoData", resourceCulture);
            }
        }
        
        public static string RCodeBypassFiderData {
            get {
                return ResourceManager.GetString("RCodeBypassFiderData", resourceCulture);
            }
        }
        
        public static string RCodeCalculatedData {
            get {
                return ResourceManager.GetString("RCodeCalculatedData", resourceCulture);
            }
        }
        
        public static string RCodeCalculatedDataNotFull {
            get {
                return ResourceManager.GetString("RCodeCalculatedDataNotFull", resourceCulture);
            }
        }
        
        public static string RCodeFillData {
            get {
                return ResourceManager.GetString("RCodeFillData", resourceCulture);
            }
        }
        
        public static string RCodeFromMaketData {
            get {
                return ResourceManager.GetString("RCodeFromMaketData", resourceCulture);
            }
        }
        
        public static string RCodeManual {
            get {
                return ResourceManager.GetString("RCodeManual", resourceCulture);
            }
        }
        
        public static string RCodeManualFixed {
            get {
                return ResourceManager.GetString("RCodeManualFixed", resourceCulture);
            }
        }
        
        public static string RCodeNoData {
            get {
                return ResourceManager.GetString("RCodeNoData", resourceCulture);
            }
        }
        
        public static string RCodeNotFull {
            get {
                return ResourceManager.GetString("RCodeNotFull", resourceCulture);
            }
        }
        
        public static string RCodeCompensationData {
            get {
                return ResourceManager.GetString("RCodeCompensationData", resourceCulture);
            }
        }
        
        public static string sRP {
            get {
                return ResourceManager.GetString("sRP", resourceCulture);
            }
        }
        
        public static string strFilterImg {
            get {
                return ResourceManager.GetString("strFilterImg", resourceCulture);
            }
        }
        
        public static string strMessage {
            get {
                return ResourceManager.GetString("strMessage", resourceCulture);
            }
        }
        
        public static string tab30Gr {
            get {
                return ResourceManager.GetString("tab30Gr", resourceCulture);
            }
        }
        
        public static string tabAutoread {
            get {
                return ResourceManager.GetString("tabAutoread", resourceCulture);
            }
        }
        
        public static string tabAutoreadLast {
            get {
                return ResourceManager.GetString("tabAutoreadLast", resourceCulture);
            }
        }
        
        public static string tabCalcPar {
            get {
                return ResourceManager.GetString("tabCalcPar", resourceCulture);
            }
        }
        
        public static string tabConsumption {
            get {
                return ResourceManager.GetString("tabConsumption", resourceCulture);
            }
        }
        
        public static string tabEv {
            get {
                return ResourceManager.GetString("tabEv", resourceCulture);
            }
        }
        
        public static string tabEventJournal {
            get {
                return ResourceManager.GetString("tabEventJournal", resourceCulture);
            }
        }
        
        public static string tabGr30 {
            get {
                return ResourceManager.GetString("tabGr30", resourceCulture);
            }
        }
        
        public static string tabGraph {
            get {
                return ResourceManager.GetString("tabGraph", resourceCulture);
            }
        }
        
        public static string tabQualityParams {
            get {
                return ResourceManager.GetString("tabQualityParams", resourceCulture);
            }
        }
        
        public static string tabScriptErrorEmail {
            get {
                return ResourceManager.GetString("tabScriptErrorEmail", resourceCulture);
            }
        }
        
        public static string tabScriptErrorMain {
            get {
                return ResourceManager.GetString("tabScriptErrorMain", resourceCulture);
            }
        }
        
        public static string tabScriptErrorSMS {
            get {
                return ResourceManager.GetString("tabScriptErrorSMS", resourceCulture);
            }
        }
        
        public static string tabText {
            get {
                return ResourceManager.GetString("tabText", resourceCulture);
            }
        }
        
        public static string tabTGr {
            get {
                return ResourceManager.GetString("tabTGr", resourceCulture);
            }
        }
        
        public static string tabTreeFider {
            get {
                return ResourceManager.GetString("tabTreeFider", resourceCulture);
            }
        }
        
        public static string tabTreeGroup {
            get {
                return ResourceManager.GetString("tabTreeGroup", resourceCulture);
            }
        }
        
        public static string tabTreePort {
            get {
                return ResourceManager.GetString("tabTreePort", resourceCulture);
            }
        }
        
        public static string titleVocabList {
            get {
                return ResourceManager.GetString("titleVocabList", resourceCulture);
            }
        }
        
        public static string tsDop {
            get {
                return ResourceManager.GetString("tsDop", resourceCulture);
            }
        }
        
        public static string tsDopParam {
            get {
                return ResourceManager.GetString("tsDopParam", resourceCulture);
            }
        }
        
        public static string tsLoss {
            get {
                return ResourceManager.GetString("tsLoss", resourceCulture);
            }
        }
        
        public static string txt1day {
            get {
                return ResourceManager.GetString("txt1day", resourceCulture);
            }
        }
        
        public static string txt1month {
            get {
                return ResourceManager.GetString("txt1month", resourceCulture);
            }
        }
        
        public static string txt60min {
            get {
                return ResourceManager.GetString("txt60min", resourceCulture);
            }
        }
        
        public static string txtAddDataShow {
            get {
                return ResourceManager.GetString("txtAddDataShow", resourceCulture);
            }
        }
        
        public static string txtAutoMail {
            get {
                return ResourceManager.GetString("txtAutoMail", resourceCulture);
            }
        }
        
        public static string txtBank {
            get {
                return ResourceManager.GetString("txtBank", resourceCulture);
            }
        }
        
        public static string txtBill {
            get {
                return ResourceManager.GetString("txtBill", resourceCulture);
            }
        }
        
        public static string txtBillingSN {
            get {
                return ResourceManager.GetString("txtBillingSN", resourceCulture);
            }
        }
        
        public static string txtCalc {
            get {
                return ResourceManager.GetString("txtCalc", resourceCulture);
            }
        }
        
        public static string txtCategor {
            get {
                return ResourceManager.GetString("txtCategor", resourceCulture);
            }
        }
        
        public static string txtCbScrViewWindow {
            get {
                return ResourceManager.GetString("txtCbScrViewWindow", resourceCulture);
            }
        }
        
        public static string txtCleanCache {
            get {
                return ResourceManager.GetString("txtCleanCache", resourceCulture);
            }
        }
        
        public static string txtComAcc {
            get {
                return ResourceManager.GetString("txtComAcc", resourceCulture);
            }
        }
        
        public static string txtCreateDog {
            get {
                return ResourceManager.GetString("txtCreateDog", resourceCulture);
            }
        }
        
        public static string txtCreateSMS {
            get {
                return ResourceManager.GetString("txtCreateSMS", resourceCulture);
            }
        }
        
        public static string txtDataSource {
            get {
                return ResourceManager.GetString("txtDataSource", resourceCulture);
            }
        }
        
        public static string txtDataSourceAll2 {
            get {
                return ResourceManager.GetString("txtDataSourceAll2", resourceCulture);
            }
        }
        
        public static string txtDefault {
            get {
                return ResourceManager.GetString("txtDefault", resourceCulture);
            }
        }
        
        public static string txtDelDataCalc {
            get {
                return ResourceManager.GetString("txtDelDataCalc", resourceCulture);
            }
        }
        
        public static string txtDelDataMet {
            get {
                return ResourceManager.GetString("txtDelDataMet", resourceCulture);
            }
        }
        
        public static string txtDelDataShow {
            get {
                return ResourceManager.GetString("txtDelDataShow", resourceCulture);
            }
        }
        
        public static string txtDelNode {
            get {
                return ResourceManager.GetString("txtDelNode", resourceCulture);
            }
        }
        
        public static string txtDelParam {
            get {
                return ResourceManager.GetString("txtDelParam", resourceCulture);
            }
        }
        
        public static string txtDelTempl {
            get {
                return ResourceManager.GetString("txtDelTempl", resourceCulture);
            }
        }
        
        public static string txtDistrib {
            get {
                return ResourceManager.GetString("txtDistrib", resourceCulture);
            }
        }
        
        public static string txtDoc {
            get {
                return ResourceManager.GetString("txtDoc", resourceCulture);
            }
        }
        
        public static string txtDogD1 {
            get {
                return ResourceManager.GetString("txtDogD1", resourceCulture);
            }
        }
        
        public static string txtDogD2 {
            get {
                return ResourceManager.GetString("txtDogD2", resourceCulture);
            }
        }
        
        public static string txtDogD3 {
            get {
                return ResourceManager.GetString("txtDogD3", resourceCulture);
            }
        }
        
        public static string txtDogNum {
            get {
                return ResourceManager.GetString("txtDogNum", resourceCulture);
            }
        }
        
        public static string txtDPay {
            get {
                return ResourceManager.GetString("txtDPay", resourceCulture);
            }
        }
        
        public static string txtEditCalcGr {
            get {
                return ResourceManager.GetString("txtEditCalcGr", resourceCulture);
            }
        }
        
        public static string txtEditCalcPar {
            get {
                return ResourceManager.GetString("txtEditCalcPar", resourceCulture);
            }
        }
        
        public static string txtEditManualUnbalance {
            get {
                return ResourceManager.GetString("txtEditManualUnbalance", resourceCulture);
            }
        }
        
        public static string txtEditObjGr {
            get {
                return ResourceManager.GetString("txtEditObjGr", resourceCulture);
            }
        }
        
        public static string txtEditTarPar {
            get {
                return ResourceManager.GetString("txtEditTarPar", resourceCulture);
            }
        }
        
        public static string txtEDRPOU {
            get {
                return ResourceManager.GetString("txtEDRPOU", resourceCulture);
            }
        }
        
        public static string txtEmail {
            get {
                return ResourceManager.GetString("txtEmail", resourceCulture);
            }
        }
        
        public static string txtErrDirContent {
            get {
                return ResourceManager.GetString("txtErrDirContent", resourceCulture);
            }
        }
        
        public static string txtErrDiscript {
            get {
                return ResourceManager.GetString("txtErrDiscript", resourceCulture);
            }
        }
        
        public static string txtErrEdit2 {
            get {
                return ResourceManager.GetString("txtErrEdit2", resourceCulture);
            }
        }
        
        public static string txtErrFider {
            get {
                return ResourceManager.GetString("txtErrFider", resourceCulture);
            }
        }
        
        public static string txtErrorEdit {
            get {
                return ResourceManager.GetString("txtErrorEdit", resourceCulture);
            }
        }
        
        public static string txtErrorInsert {
            get {
                return ResourceManager.GetString("txtErrorInsert", resourceCulture);
            }
        }
        
        public static string txtErrorUpdate {
            get {
                return ResourceManager.GetString("txtErrorUpdate", resourceCulture);
            }
        }
        
        public static string txtFindReqUpdate {
            get {
                return ResourceManager.GetString("txtFindReqUpdate", resourceCulture);
            }
        }
        
        public static string txtFioD1 {
            get {
                return ResourceManager.GetString("txtFioD1", resourceCulture);
            }
        }
        
        public static string txtFioD2 {
            get {
                return ResourceManager.GetString("txtFioD2", resourceCulture);
            }
        }
        
        public static string txtFioE1 {
            get {
                return ResourceManager.GetString("txtFioE1", resourceCulture);
            }
        }
        
        public static string txtFirmType {
            get {
                return ResourceManager.GetString("txtFirmType", resourceCulture);
            }
        }
        
        public static string txtFullAddr {
            get {
                return ResourceManager.GetString("txtFullAddr", resourceCulture);
            }
        }
        
        public static string txtFullName {
            get {
                return ResourceManager.GetString("txtFullName", resourceCulture);
            }
        }
        
        public static string txtFullUrAddr {
            get {
                return ResourceManager.GetString("txtFullUrAddr", resourceCulture);
            }
        }
        
        public static string txtGetPointSMS {
            get {
                return ResourceManager.GetString("txtGetPointSMS", resourceCulture);
            }
        }
        
        public static string txtGetReqUpdate {
            get {
                return ResourceManager.GetString("txtGetReqUpdate", resourceCulture);
            }
        }
        
        public static string txtGetReqUpdate1 {
            get {
                return ResourceManager.GetString("txtGetReqUpdate1", resourceCulture);
            }
        }
        
        public static string txtGetReqUpdate2 {
            get {
                return ResourceManager.GetString("txtGetReqUpdate2", resourceCulture);
            }
        }
        
        public static string txtIMAP {
            get {
                return ResourceManager.GetString("txtIMAP", resourceCulture);
            }
        }
        
        public static string txtIndefin {
            get {
                return ResourceManager.GetString("txtIndefin", resourceCulture);
            }
        }
        
        public static string txtINN {
            get {
                return ResourceManager.GetString("txtINN", resourceCulture);
            }
        }
        
        public static string txtMaketKodExist {
            get {
                return ResourceManager.GetString("txtMaketKodExist", resourceCulture);
            }
        }
        
        public static string txtMaketSend {
            get {
                return ResourceManager.GetString("txtMaketSend", resourceCulture);
            }
        }
        
        public static string txtMaxLength {
            get {
                return ResourceManager.GetString("txtMaxLength", resourceCulture);
            }
        }
        
        public static string txtMFO {
            get {
                return ResourceManager.GetString("txtMFO", resourceCulture);
            }
        }
        
        public static string txtNewCalcGr {
            get {
                return ResourceManager.GetString("txtNewCalcGr", resourceCulture);
            }
        }
        
        public static string txtNewCalcPar {
            get {
                return ResourceManager.GetString("txtNewCalcPar", resourceCulture);
            }
        }
        
        public static string txtNewManualUnbalance {
            get {
                return ResourceManager.GetString("txtNewManualUnbalance", resourceCulture);
            }
        }
        
        public static string txtNewTarPar {
            get {
                return ResourceManager.GetString("txtNewTarPar", resourceCulture);
            }
        }
        
        public static string txtNoData {
            get {
                return ResourceManager.GetString("txtNoData", resourceCulture);
            }
        }
        
        public static string txtNoSendingData {
            get {
                return ResourceManager.GetString("txtNoSendingData", resourceCulture);
            }
        }
        
        public static string txtNotSend {
            get {
                return ResourceManager.GetString("txtNotSend", resourceCulture);
            }
        }
        
        public static string txtObj {
            get {
                return ResourceManager.GetString("txtObj", resourceCulture);
            }
        }
        
        public static string txtObjTypeOper {
            get {
                return ResourceManager.GetString("txtObjTypeOper", resourceCulture);
            }
        }
        
        public static string txtOldLogs {
            get {
                return ResourceManager.GetString("txtOldLogs", resourceCulture);
            }
        }
        
        public static string txtOldRecArc {
            get {
                return ResourceManager.GetString("txtOldRecArc", resourceCulture);
            }
        }
        
        public static string txtOldRecArcFiles {
            get {
                return ResourceManager.GetString("txtOldRecArcFiles", resourceCulture);
            }
        }
        
        public static string txtOperator {
            get {
                return ResourceManager.GetString("txtOperator", resourceCulture);
            }
        }
        
        public static string txtOperator2 {
            get {
                return ResourceManager.GetString("txtOperator2", resourceCulture);
            }
        }
        
        public static string txtOperatorE {
            get {
                return ResourceManager.GetString("txtOperatorE", resourceCulture);
            }
        }
        
        public static string txtOptions {
            get {
                return ResourceManager.GetString("txtOptions", resourceCulture);
            }
        }
        
        public static string txtPerson {
            get {
                return ResourceManager.GetString("txtPerson", resourceCulture);
            }
        }
        
        public static string txtPOP3 {
            get {
                return ResourceManager.GetString("txtPOP3", resourceCulture);
            }
        }
        
        public static string txtPosada {
            get {
                return ResourceManager.GetString("txtPosada", resourceCulture);
            }
        }
        
        public static string txtPostach1 {
            get {
                return ResourceManager.GetString("txtPostach1", resourceCulture);
            }
        }
        
        public static string txtReceiveOk {
            get {
                return ResourceManager.GetString("txtReceiveOk", resourceCulture);
            }
        }
        
        public static string txtRelayState {
            get {
                return ResourceManager.GetString("txtRelayState", resourceCulture);
            }
        }
        
        public static string txtSaveCard {
            get {
                return ResourceManager.GetString("txtSaveCard", resourceCulture);
            }
        }
        
        public static string txtScheme {
            get {
                return ResourceManager.GetString("txtScheme", resourceCulture);
            }
        }
        
        public static string txtSelect {
            get {
                return ResourceManager.GetString("txtSelect", resourceCulture);
            }
        }
        
        public static string txtSelectDate {
            get {
                return ResourceManager.GetString("txtSelectDate", resourceCulture);
            }
        }
        
        public static string txtSelectInterval {
            get {
                return ResourceManager.GetString("txtSelectInterval", resourceCulture);
            }
        }
        
        public static string txtSelElement {
            get {
                return ResourceManager.GetString("txtSelElement", resourceCulture);
            }
        }
        
        public static string txtSelTransport {
            get {
                return ResourceManager.GetString("txtSelTransport", resourceCulture);
            }
        }
        
        public static string txtSending {
            get {
                return ResourceManager.GetString("txtSending", resourceCulture);
            }
        }
        
        public static string txtSendingData {
            get {
                return ResourceManager.GetString("txtSendingData", resourceCulture);
            }
        }
        
        public static string txtSendOk {
            get {
                return ResourceManager.GetString("txtSendOk", resourceCulture);
            }
        }
        
        public static string txtServForm {
            get {
                return ResourceManager.GetString("txtServForm", resourceCulture);
            }
        }
        
        public static string txtServFormErr {
            get {
                return ResourceManager.GetString("txtServFormErr", resourceCulture);
            }
        }
        
        public static string txtServFormOk {
            get {
                return ResourceManager.GetString("txtServFormOk", resourceCulture);
            }
        }
        
        public static string txtSetDbLang {
            get {
                return ResourceManager.GetString("txtSetDbLang", resourceCulture);
            }
        }
        
        public static string txtSignD {
            get {
                return ResourceManager.GetString("txtSignD", resourceCulture);
            }
        }
        
        public static string txtSignP {
            get {
                return ResourceManager.GetString("txtSignP", resourceCulture);
            }
        }
        
        public static string txtSMS {
            get {
                return ResourceManager.GetString("txtSMS", resourceCulture);
            }
        }
        
        public static string txtSuccessSetDbLang {
            get {
                return ResourceManager.GetString("txtSuccessSetDbLang", resourceCulture);
            }
        }
        
        public static string txtTable {
            get {
                return ResourceManager.GetString("txtTable", resourceCulture);
            }
        }
        
        public static string txtTarifPlan {
            get {
                return ResourceManager.GetString("txtTarifPlan", resourceCulture);
            }
        }
        
        public static string txtTaskNotDel {
            get {
                return ResourceManager.GetString("txtTaskNotDel", resourceCulture);
            }
        }
        
        public static string txtTechAcc {
            get {
                return ResourceManager.GetString("txtTechAcc", resourceCulture);
            }
        }
        
        public static string txtTelefon {
            get {
                return ResourceManager.GetString("txtTelefon", resourceCulture);
            }
        }
        
        public static string txtTelefonE {
            get {
                return ResourceManager.GetString("txtTelefonE", resourceCulture);
            }
        }
        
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
        
        public static string vocTransPower {
            get {
                return ResourceManager.GetString("vocTransPower", resourceCulture);
            }
        }
        
        public static string vocTransVolt {
            get {
                return ResourceManager.GetString("vocTransVolt", resourceCulture);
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
        
        public static string cHaspIgnoreLocal {
            get {
                return ResourceManager.GetString("cHaspIgnoreLocal", resourceCulture);
            }
        }
        
        public static string cToTray {
            get {
                return ResourceManager.GetString("cToTray", resourceCulture);
            }
        }
        
        public static string mnPrintPreview {
            get {
                return ResourceManager.GetString("mnPrintPreview", resourceCulture);
            }
        }
        
        public static string cTaskState {
            get {
                return ResourceManager.GetString("cTaskState", resourceCulture);
            }
        }
        public static string mnRecalcFider {
            get {
                return ResourceManager.GetString("mnRecalcFider", resourceCulture);
            }
        }
        
        public static string mnFillMeterData {
            get {
                return ResourceManager.GetString("mnFillMeterData", resourceCulture);
            }
        }
        
        public static string mnCompensation {
            get {
                return ResourceManager.GetString("mnCompensation", resourceCulture);
            }
        }
        
        public static string mnRunScripts {
            get {
                return ResourceManager.GetString("mnRunScripts", resourceCulture);
            }
        }
        
        public static string mnExportConf {
            get {
                return ResourceManager.GetString("mnExportConf", resourceCulture);
            }
        }
        
        public static string mnImportConf {
            get {
                return ResourceManager.GetString("mnImportConf", resourceCulture);
            }
        }
        
        public static string mnImportCalcData {
            get {
                return ResourceManager.GetString("mnImportCalcData", resourceCulture);
            }
        }
        
        public static string mnUnbalance {
            get {
                return ResourceManager.GetString("mnUnbalance", resourceCulture);
            }
        }
        
        public static string colIncoming {
            get {
                return ResourceManager.GetString("colIncoming", resourceCulture);
            }
        }
        
        public static string colOutgoing {
            get {
                return ResourceManager.GetString("colOutgoing", resourceCulture);
            }
        }
        
        public static string colUnbalance {
            get {
                return ResourceManager.GetString("colUnbalance", resourceCulture);
            }
        }
        
        public static string colAUnbalance {
            get {
                return ResourceManager.GetString("colAUnbalance", resourceCulture);
            }
        }
        
        public static string colDataFull {
            get {
                return ResourceManager.GetString("colDataFull", resourceCulture);
            }
        }
        
        public static string colReason {
            get {
                return ResourceManager.GetString("colReason", resourceCulture);
            }
        }
        
        public static string mScriptResults {
            get {
                return ResourceManager.GetString("mScriptResults", resourceCulture);
            }
        }
        
        public static string colResult {
            get {
                return ResourceManager.GetString("colResult", resourceCulture);
            }
        }
        
        public static string lblAct {
            get {
                return ResourceManager.GetString("lblAct", resourceCulture);
            }
        }
        
        public static string lblPhoto {
            get {
                return ResourceManager.GetString("lblPhoto", resourceCulture);
            }
        }
        
        public static string lblAddAct {
            get {
                return ResourceManager.GetString("lblAddAct", resourceCulture);
            }
        }
        
        public static string lblAddPhoto {
            get {
                return ResourceManager.GetString("lblAddPhoto", resourceCulture);
            }
        }
        
        public static string btShowDoc {
            get {
                return ResourceManager.GetString("btShowDoc", resourceCulture);
            }
        }
        
        public static string lblKtp {
            get {
                return ResourceManager.GetString("lblKtp", resourceCulture);
            }
        }
        
        public static string lblActs {
            get {
                return ResourceManager.GetString("lblActs", resourceCulture);
            }
        }
        
        public static string lblPhotos {
            get {
                return ResourceManager.GetString("lblPhotos", resourceCulture);
            }
        }
        
        public static string lblSeals {
            get {
                return ResourceManager.GetString("lblSeals", resourceCulture);
            }
        }
        
        public static string lblRem {
            get {
                return ResourceManager.GetString("lblRem", resourceCulture);
            }
        }
        
        public static string tabDocList {
            get {
                return ResourceManager.GetString("tabDocList", resourceCulture);
            }
        }
        
        public static string lblDaysNoData {
            get {
                return ResourceManager.GetString("lblDaysNoData", resourceCulture);
            }
        }
        
        public static string lblLastDate {
            get {
                return ResourceManager.GetString("lblLastDate", resourceCulture);
            }
        }
        
        public static string lblMeters {
            get {
                return ResourceManager.GetString("lblMeters", resourceCulture);
            }
        }
        
        public static string lblBalanceReport {
            get {
                return ResourceManager.GetString("lblBalanceReport", resourceCulture);
            }
        }
        
        public static string lblReadHistory {
            get {
                return ResourceManager.GetString("lblReadHistory", resourceCulture);
            }
        }
        
        public static string cbYear {
            get {
                return ResourceManager.GetString("cbYear", resourceCulture);
            }
        }
        
        public static string lblDetail {
            get {
                return ResourceManager.GetString("lblDetail", resourceCulture);
            }
        }
        
        public static string btLoadBilling {
            get {
                return ResourceManager.GetString("btLoadBilling", resourceCulture);
            }
        }
        
        public static string lblTransType {
            get {
                return ResourceManager.GetString("lblTransType", resourceCulture);
            }
        }
        
        public static string lblKoef {
            get {
                return ResourceManager.GetString("lblKoef", resourceCulture);
            }
        }
        
        public static string lblPrimWork {
            get {
                return ResourceManager.GetString("lblPrimWork", resourceCulture);
            }
        }
        
        public static string lblPrimOwner {
            get {
                return ResourceManager.GetString("lblPrimOwner", resourceCulture);
            }
        }
        
        public static string tabBalance {
            get {
                return ResourceManager.GetString("tabBalance", resourceCulture);
            }
        }
        
        public static string lblBilling {
            get {
                return ResourceManager.GetString("lblBilling", resourceCulture);
            }
        }
        
        public static string lblNote {
            get {
                return ResourceManager.GetString("lblNote", resourceCulture);
            }
        }
        
        public static string lblFromYearStart {
            get {
                return ResourceManager.GetString("lblFromYearStart", resourceCulture);
            }
        }
        
        public static string lblInclude {
            get {
                return ResourceManager.GetString("lblInclude", resourceCulture);
            }
        }
        
        public static string lblConsF {
            get {
                return ResourceManager.GetString("lblConsF", resourceCulture);
            }
        }
        
        public static string lblConsU {
            get {
                return ResourceManager.GetString("lblConsU", resourceCulture);
            }
        }
        
        public static string lblShowPanForm {
            get {
                return ResourceManager.GetString("lblShowPanForm", resourceCulture);
            }
        }
        
        public static string lblAskExit {
            get {
                return ResourceManager.GetString("lblAskExit", resourceCulture);
            }
        }
        
        public static string lblBillingUrl {
            get {
                return ResourceManager.GetString("lblBillingUrl", resourceCulture);
            }
        }
        
        public static string lblBillingParam {
            get {
                return ResourceManager.GetString("lblBillingParam", resourceCulture);
            }
        }
        
        public static string lblTransPowerNom {
            get {
                return ResourceManager.GetString("lblTransPowerNom", resourceCulture);
            }
        }
        
        public static string lblTransVoltNom {
            get {
                return ResourceManager.GetString("lblTransVoltNom", resourceCulture);
            }
        }
        
        public static string mnMassOperations {
            get {
                return ResourceManager.GetString("mnMassOperations", resourceCulture);
            }
        }
        
        public static string tabFunctions {
            get {
                return ResourceManager.GetString("tabFunctions", resourceCulture);
            }
        }
        
    }
}
