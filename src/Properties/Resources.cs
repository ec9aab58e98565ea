using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace ExamCreator.Properties {
    [GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ExamCreator.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AllRightsReserved {
            get {
                return ResourceManager.GetString("AllRightsReserved", resourceCulture);
            }
        }
        
        public static string AppCodeName {
            get {
                return ResourceManager.GetString("AppCodeName", resourceCulture);
            }
        }
        
        public static string AppName {
            get {
                return ResourceManager.GetString("AppName", resourceCulture);
            }
        }
        
        public static string Button_Activate {
            get {
                return ResourceManager.GetString("Button_Activate", resourceCulture);
            }
        }
        
        public static string Button_BuyFullVersion {
            get {
                return ResourceManager.GetString("Button_BuyFullVersion", resourceCulture);
            }
        }
        
        public static string Button_Canceling {
            get {
                return ResourceManager.GetString("Button_Canceling", resourceCulture);
            }
        }
        
        public static string Button_Close {
            get {
                return ResourceManager.GetString("Button_Close", resourceCulture);
            }
        }
        
        public static string Button_Continue {
            get {
                return ResourceManager.GetString("Button_Continue", resourceCulture);
            }
        }
        
        public static string Button_Deactivate {
            get {
                return ResourceManager.GetString("Button_Deactivate", resourceCulture);
            }
        }
        
        public static string Button_DeleteSelected {
            get {
                return ResourceManager.GetString("Button_DeleteSelected", resourceCulture);
            }
        }
        
        public static string Button_EditSection {
            get {
                return ResourceManager.GetString("Button_EditSection", resourceCulture);
            }
        }
        
        public static string Button_EnterLicenseKey {
            get {
                return ResourceManager.GetString("Button_EnterLicenseKey", resourceCulture);
            }
        }
        
        public static string Button_NewAnswer {
            get {
                return ResourceManager.GetString("Button_NewAnswer", resourceCulture);
            }
        }
        
        public static string Button_NewImage {
            get {
                return ResourceManager.GetString("Button_NewImage", resourceCulture);
            }
        }
        
        public static string Button_NewItem {
            get {
                return ResourceManager.GetString("Button_NewItem", resourceCulture);
            }
        }
        
        public static string Button_NewSection {
            get {
                return ResourceManager.GetString("Button_NewSection", resourceCulture);
            }
        }
        
        public static string Button_StartConversion {
            get {
                return ResourceManager.GetString("Button_StartConversion", resourceCulture);
            }
        }
        
        public static string ButtonActivate {
            get {
                return ResourceManager.GetString("ButtonActivate", resourceCulture);
            }
        }
        
        public static string ButtonBug {
            get {
                return ResourceManager.GetString("ButtonBug", resourceCulture);
            }
        }
        
        public static string ButtonCancel {
            get {
                return ResourceManager.GetString("ButtonCancel", resourceCulture);
            }
        }
        
        public static string ButtonClose {
            get {
                return ResourceManager.GetString("ButtonClose", resourceCulture);
            }
        }
        
        public static string ButtonContinue {
            get {
                return ResourceManager.GetString("ButtonContinue", resourceCulture);
            }
        }
        
        public static string ButtonDislike {
            get {
                return ResourceManager.GetString("ButtonDislike", resourceCulture);
            }
        }
        
        public static string ButtonEneterCode {
            get {
                return ResourceManager.GetString("ButtonEneterCode", resourceCulture);
            }
        }
        
        public static string ButtonLike {
            get {
                return ResourceManager.GetString("ButtonLike", resourceCulture);
            }
        }
        
        public static string ButtonOk {
            get {
                return ResourceManager.GetString("ButtonOk", resourceCulture);
            }
        }
        
        public static string ButtonOrder {
            get {
                return ResourceManager.GetString("ButtonOrder", resourceCulture);
            }
        }
        
        public static string ButtonSearch {
            get {
                return ResourceManager.GetString("ButtonSearch", resourceCulture);
            }
        }
        
        public static string ButtonSend {
            get {
                return ResourceManager.GetString("ButtonSend", resourceCulture);
            }
        }
        
        public static string ButtonSending {
            get {
                return ResourceManager.GetString("ButtonSending", resourceCulture);
            }
        }
        
        public static string ButtonSuggestion {
            get {
                return ResourceManager.GetString("ButtonSuggestion", resourceCulture);
            }
        }
        
        public static string DialogFilter_Images {
            get {
                return ResourceManager.GetString("DialogFilter_Images", resourceCulture);
            }
        }
        
        public static string DialogFilter_Import {
            get {
                return ResourceManager.GetString("DialogFilter_Import", resourceCulture);
            }
        }
        
        public static string DialogFilter_JpgPng {
            get {
                return ResourceManager.GetString("DialogFilter_JpgPng", resourceCulture);
            }
        }
        
        public static string ErrorFieldIsRequired {
            get {
                return ResourceManager.GetString("ErrorFieldIsRequired", resourceCulture);
            }
        }
        
        public static string ExamStruct_RootNode {
            get {
                return ResourceManager.GetString("ExamStruct_RootNode", resourceCulture);
            }
        }
        
        public static string Extension_DotJpg {
            get {
                return ResourceManager.GetString("Extension_DotJpg", resourceCulture);
            }
        }
        
        public static string Extension_DotPng {
            get {
                return ResourceManager.GetString("Extension_DotPng", resourceCulture);
            }
        }
        
        public static string Extension_Jpg {
            get {
                return ResourceManager.GetString("Extension_Jpg", resourceCulture);
            }
        }
        
        public static string Extension_Png {
            get {
                return ResourceManager.GetString("Extension_Png", resourceCulture);
            }
        }
        
        public static string InvalidRegistrationCodeEntered {
            get {
                return ResourceManager.GetString("InvalidRegistrationCodeEntered", resourceCulture);
            }
        }
        
        public static string Label_Answers {
            get {
                return ResourceManager.GetString("Label_Answers", resourceCulture);
            }
        }
        
        public static string Label_Author {
            get {
                return ResourceManager.GetString("Label_Author", resourceCulture);
            }
        }
        
        public static string Label_CaseStudy {
            get {
                return ResourceManager.GetString("Label_CaseStudy", resourceCulture);
            }
        }
        
        public static string Label_CorrectAnswer {
            get {
                return ResourceManager.GetString("Label_CorrectAnswer", resourceCulture);
            }
        }
        
        public static string Label_Date {
            get {
                return ResourceManager.GetString("Label_Date", resourceCulture);
            }
        }
        
        public static string Label_Description {
            get {
                return ResourceManager.GetString("Label_Description", resourceCulture);
            }
        }
        
        public static string Label_DragAndDrop {
            get {
                return ResourceManager.GetString("Label_DragAndDrop", resourceCulture);
            }
        }
        
        public static string Label_Email {
            get {
                return ResourceManager.GetString("Label_Email", resourceCulture);
            }
        }
        
        public static string Label_ExamName {
            get {
                return ResourceManager.GetString("Label_ExamName", resourceCulture);
            }
        }
        
        public static string Label_Exhibits {
            get {
                return ResourceManager.GetString("Label_Exhibits", resourceCulture);
            }
        }
        
        public static string Label_ExpirationDate {
            get {
                return ResourceManager.GetString("Label_ExpirationDate", resourceCulture);
            }
        }
        
        public static string Label_Explanation {
            get {
                return ResourceManager.GetString("Label_Explanation", resourceCulture);
            }
        }
        
        public static string Label_FileVersion {
            get {
                return ResourceManager.GetString("Label_FileVersion", resourceCulture);
            }
        }
        
        public static string Label_FillInTheBlank {
            get {
                return ResourceManager.GetString("Label_FillInTheBlank", resourceCulture);
            }
        }
        
        public static string Label_HotArea {
            get {
                return ResourceManager.GetString("Label_HotArea", resourceCulture);
            }
        }
        
        public static string Label_Items {
            get {
                return ResourceManager.GetString("Label_Items", resourceCulture);
            }
        }
        
        public static string Label_Key {
            get {
                return ResourceManager.GetString("Label_Key", resourceCulture);
            }
        }
        
        public static string Label_LicensedTo {
            get {
                return ResourceManager.GetString("Label_LicensedTo", resourceCulture);
            }
        }
        
        public static string LabelMultipleChoiceMultipleAnswers {
            get {
                return ResourceManager.GetString("Label_MultipleChoiceMultipleAnswers", resourceCulture);
            }
        }
        
        public static string LabelMultipleChoiceSingleAnswer {
            get {
                return ResourceManager.GetString("Label_MultipleChoiceSingleAnswer", resourceCulture);
            }
        }
        
        public static string Label_Note {
            get {
                return ResourceManager.GetString("Label_Note", resourceCulture);
            }
        }
        
        public static string Label_Number {
            get {
                return ResourceManager.GetString("Label_Number", resourceCulture);
            }
        }
        
        public static string Label_PassingScore {
            get {
                return ResourceManager.GetString("Label_PassingScore", resourceCulture);
            }
        }
        
        public static string Label_PointAndShoot {
            get {
                return ResourceManager.GetString("Label_PointAndShoot", resourceCulture);
            }
        }
        
        public static string Label_Protection {
            get {
                return ResourceManager.GetString("Label_Protection", resourceCulture);
            }
        }
        
        public static string Label_Question {
            get {
                return ResourceManager.GetString("Label_Question", resourceCulture);
            }
        }
        
        public static string Label_QuestionGroup {
            get {
                return ResourceManager.GetString("Label_QuestionGroup", resourceCulture);
            }
        }
        
        public static string Label_QuestionType {
            get {
                return ResourceManager.GetString("Label_QuestionType", resourceCulture);
            }
        }
        
        public static string Label_Section {
            get {
                return ResourceManager.GetString("Label_Section", resourceCulture);
            }
        }
        
        public static string Label_SectionName {
            get {
                return ResourceManager.GetString("Label_SectionName", resourceCulture);
            }
        }
        
        public static string Label_Sections {
            get {
                return ResourceManager.GetString("Label_Sections", resourceCulture);
            }
        }
        
        public static string Label_TestletName {
            get {
                return ResourceManager.GetString("Label_TestletName", resourceCulture);
            }
        }
        
        public static string Label_TimeLimit {
            get {
                return ResourceManager.GetString("Label_TimeLimit", resourceCulture);
            }
        }
        
        public static string Label_Title {
            get {
                return ResourceManager.GetString("Label_Title", resourceCulture);
            }
        }
        
        public static string LabelEmail {
            get {
                return ResourceManager.GetString("LabelEmail", resourceCulture);
            }
        }
        
        public static string LabelExamTree {
            get {
                return ResourceManager.GetString("LabelExamTree", resourceCulture);
            }
        }
        
        public static string LabelKey {
            get {
                return ResourceManager.GetString("LabelKey", resourceCulture);
            }
        }
        
        public static string LabelSearch {
            get {
                return ResourceManager.GetString("LabelSearch", resourceCulture);
            }
        }
        
        public static string LabelSearch_ItemsFound {
            get {
                return ResourceManager.GetString("LabelSearch_ItemsFound", resourceCulture);
            }
        }
        
        public static string LabelVersion {
            get {
                return ResourceManager.GetString("LabelVersion", resourceCulture);
            }
        }
        
        public static string Link_RecoverKey {
            get {
                return ResourceManager.GetString("Link_RecoverKey", resourceCulture);
            }
        }
        
        public static string Link_RenewSubscription {
            get {
                return ResourceManager.GetString("Link_RenewSubscription", resourceCulture);
            }
        }
        
        public static System.Drawing.Icon mainapp {
            get {
                object obj = ResourceManager.GetObject("mainapp", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        public static string MenuItem_About {
            get {
                return ResourceManager.GetString("MenuItem_About", resourceCulture);
            }
        }
        
        public static string MenuItem_Activate {
            get {
                return ResourceManager.GetString("MenuItem_Activate", resourceCulture);
            }
        }
        
        public static string MenuItem_AllImages {
            get {
                return ResourceManager.GetString("MenuItem_AllImages", resourceCulture);
            }
        }
        
        public static string MenuItem_ChangeType {
            get {
                return ResourceManager.GetString("MenuItem_ChangeType", resourceCulture);
            }
        }
        
        public static string MenuItem_Close {
            get {
                return ResourceManager.GetString("MenuItem_Close", resourceCulture);
            }
        }
        
        public static string MenuItem_Copy {
            get {
                return ResourceManager.GetString("MenuItem_Copy", resourceCulture);
            }
        }
        
        public static string MenuItem_Cut {
            get {
                return ResourceManager.GetString("MenuItem_Cut", resourceCulture);
            }
        }
        
        public static string MenuItem_Delete {
            get {
                return ResourceManager.GetString("MenuItem_Delete", resourceCulture);
            }
        }
        
        public static string MenuItem_File_Import {
            get {
                return ResourceManager.GetString("MenuItem_File_Import", resourceCulture);
            }
        }
        
        public static string MenuItem_File_ImportWriter {
            get {
                return ResourceManager.GetString("MenuItem_File_ImportWriter", resourceCulture);
            }
        }
        
        public static string MenuItem_File_New {
            get {
                return ResourceManager.GetString("MenuItem_File_New", resourceCulture);
            }
        }
        
        public static string MenuItem_File_Open {
            get {
                return ResourceManager.GetString("MenuItem_File_Open", resourceCulture);
            }
        }
        
        public static string MenuItem_File_Print {
            get {
                return ResourceManager.GetString("MenuItem_File_Print", resourceCulture);
            }
        }
        
        public static string MenuItem_File_Save {
            get {
                return ResourceManager.GetString("MenuItem_File_Save", resourceCulture);
            }
        }
        
        public static string MenuItem_File_Save_As {
            get {
                return ResourceManager.GetString("MenuItem_File_Save_As", resourceCulture);
            }
        }
        
        public static string MenuItem_Find {
            get {
                return ResourceManager.GetString("MenuItem_Find", resourceCulture);
            }
        }
        
        public static string MenuItem_ImportPdfQuick {
            get {
                return ResourceManager.GetString("MenuItem_ImportPdfQuick", resourceCulture);
            }
        }
        
        public static string MenuItem_ImportPdfStandart {
            get {
                return ResourceManager.GetString("MenuItem_ImportPdfStandart", resourceCulture);
            }
        }
        
        public static string MenuItem_MoveBottom {
            get {
                return ResourceManager.GetString("MenuItem_MoveBottom", resourceCulture);
            }
        }
        
        public static string MenuItem_MoveDown {
            get {
                return ResourceManager.GetString("MenuItem_MoveDown", resourceCulture);
            }
        }
        
        public static string MenuItem_MoveTo {
            get {
                return ResourceManager.GetString("MenuItem_MoveTo", resourceCulture);
            }
        }
        
        public static string MenuItem_MoveTop {
            get {
                return ResourceManager.GetString("MenuItem_MoveTop", resourceCulture);
            }
        }
        
        public static string MenuItem_MoveUp {
            get {
                return ResourceManager.GetString("MenuItem_MoveUp", resourceCulture);
            }
        }
        
        public static string MenuItem_NewExam {
            get {
                return ResourceManager.GetString("MenuItem_NewExam", resourceCulture);
            }
        }
        
        public static string MenuItem_NewQuestion {
            get {
                return ResourceManager.GetString("MenuItem_NewQuestion", resourceCulture);
            }
        }
        
        public static string MenuItem_OpenRtfFile {
            get {
                return ResourceManager.GetString("MenuItem_OpenRtfFile", resourceCulture);
            }
        }
        
        public static string MenuItem_OpenTxtFile {
            get {
                return ResourceManager.GetString("MenuItem_OpenTxtFile", resourceCulture);
            }
        }
        
        public static string MenuItem_Paste {
            get {
                return ResourceManager.GetString("MenuItem_Paste", resourceCulture);
            }
        }
        
        public static string MenuItem_Preferences {
            get {
                return ResourceManager.GetString("MenuItem_Preferences", resourceCulture);
            }
        }
        
        public static string MenuItem_Publish {
            get {
                return ResourceManager.GetString("MenuItem_Publish", resourceCulture);
            }
        }
        
        public static string MenuItem_Quit {
            get {
                return ResourceManager.GetString("MenuItem_Quit", resourceCulture);
            }
        }
        
        public static string MenuItem_Rename {
            get {
                return ResourceManager.GetString("MenuItem_Rename", resourceCulture);
            }
        }
        
        public static string MenuItem_UpdateQuestionNumbers {
            get {
                return ResourceManager.GetString("MenuItem_UpdateQuestionNumbers", resourceCulture);
            }
        }
        
        public static string MenuItem_WebSite {
            get {
                return ResourceManager.GetString("MenuItem_WebSite", resourceCulture);
            }
        }
        
        public static string Message_ActivOk {
            get {
                return ResourceManager.GetString("Message_ActivOk", resourceCulture);
            }
        }
        
        public static string Message_CloseWindow {
            get {
                return ResourceManager.GetString("Message_CloseWindow", resourceCulture);
            }
        }
        
        public static string Message_ErrorDecryptFile {
            get {
                return ResourceManager.GetString("Message_ErrorDecryptFile", resourceCulture);
            }
        }
        
        public static string Message_NoMemory {
            get {
                return ResourceManager.GetString("Message_NoMemory", resourceCulture);
            }
        }
        
        public static string Message_UnableImportPDF {
            get {
                return ResourceManager.GetString("Message_UnableImportPDF", resourceCulture);
            }
        }
        
        public static string MessageCannotFindText {
            get {
                return ResourceManager.GetString("MessageCannotFindText", resourceCulture);
            }
        }
        
        public static string MsgThankFeedback {
            get {
                return ResourceManager.GetString("MsgThankFeedback", resourceCulture);
            }
        }
        
        public static string print_answer_single {
            get {
                return ResourceManager.GetString("print_answer_single", resourceCulture);
            }
        }
        
        public static string print_answers_dragdrop {
            get {
                return ResourceManager.GetString("print_answers_dragdrop", resourceCulture);
            }
        }
        
        public static string print_answers_hotarea {
            get {
                return ResourceManager.GetString("print_answers_hotarea", resourceCulture);
            }
        }
        
        public static string print_answers_hotpoint {
            get {
                return ResourceManager.GetString("print_answers_hotpoint", resourceCulture);
            }
        }
        
        public static string print_answers_single {
            get {
                return ResourceManager.GetString("print_answers_single", resourceCulture);
            }
        }
        
        public static string print_answers_text {
            get {
                return ResourceManager.GetString("print_answers_text", resourceCulture);
            }
        }
        
        public static string print_correct_answer_dragdrop {
            get {
                return ResourceManager.GetString("print_correct_answer_dragdrop", resourceCulture);
            }
        }
        
        public static string print_correct_answer_hotarea {
            get {
                return ResourceManager.GetString("print_correct_answer_hotarea", resourceCulture);
            }
        }
        
        public static string print_correct_answer_hotpoint {
            get {
                return ResourceManager.GetString("print_correct_answer_hotpoint", resourceCulture);
            }
        }
        
        public static string print_correct_answer_single_multiple {
            get {
                return ResourceManager.GetString("print_correct_answer_single_multiple", resourceCulture);
            }
        }
        
        public static string print_correct_answer_text {
            get {
                return ResourceManager.GetString("print_correct_answer_text", resourceCulture);
            }
        }
        
        public static string print_correct_answers {
            get {
                return ResourceManager.GetString("print_correct_answers", resourceCulture);
            }
        }
        
        public static string print_css {
            get {
                return ResourceManager.GetString("print_css", resourceCulture);
            }
        }
        
        public static string print_exam {
            get {
                return ResourceManager.GetString("print_exam", resourceCulture);
            }
        }
        
        public static string print_file_info {
            get {
                return ResourceManager.GetString("print_file_info", resourceCulture);
            }
        }
        
        public static string print_file_info_item {
            get {
                return ResourceManager.GetString("print_file_info_item", resourceCulture);
            }
        }
        
        public static string print_html {
            get {
                return ResourceManager.GetString("print_html", resourceCulture);
            }
        }
        
        public static string print_qset {
            get {
                return ResourceManager.GetString("print_qset", resourceCulture);
            }
        }
        
        public static string print_question {
            get {
                return ResourceManager.GetString("print_question", resourceCulture);
            }
        }
        
        public static string print_test_description {
            get {
                return ResourceManager.GetString("print_test_description", resourceCulture);
            }
        }
        
        public static string print_testlet {
            get {
                return ResourceManager.GetString("print_testlet", resourceCulture);
            }
        }
        
        public static string PublicAPI {
            get {
                return ResourceManager.GetString("PublicAPI", resourceCulture);
            }
        }
        
        public static string Question_DeactivateLicense {
            get {
                return ResourceManager.GetString("Question_DeactivateLicense", resourceCulture);
            }
        }
        
        public static string Question_DeleteSection {
            get {
                return ResourceManager.GetString("Question_DeleteSection", resourceCulture);
            }
        }
        
        public static string Question_UpdateAvailable {
            get {
                return ResourceManager.GetString("Question_UpdateAvailable", resourceCulture);
            }
        }
        
        public static string Regex_Email {
            get {
                return ResourceManager.GetString("Regex_Email", resourceCulture);
            }
        }
        
        public static string Regex_Key {
            get {
                return ResourceManager.GetString("Regex_Key", resourceCulture);
            }
        }
        
        public static string snippet_exam {
            get {
                return ResourceManager.GetString("snippet_exam", resourceCulture);
            }
        }
        
        public static string snippet_qset {
            get {
                return ResourceManager.GetString("snippet_qset", resourceCulture);
            }
        }
        
        public static string snippet_question {
            get {
                return ResourceManager.GetString("snippet_question", resourceCulture);
            }
        }
        
        public static string snippet_testlet {
            get {
                return ResourceManager.GetString("snippet_testlet", resourceCulture);
            }
        }
        
        public static string StringOpenFileFormats {
            get {
                return ResourceManager.GetString("StringOpenFileFormats", resourceCulture);
            }
        }
        
        public static string TableHeaderArea {
            get {
                return ResourceManager.GetString("TableHeaderArea", resourceCulture);
            }
        }
        
        public static string TableHeaderQuestion {
            get {
                return ResourceManager.GetString("TableHeaderQuestion", resourceCulture);
            }
        }
        
        public static string TableHeaderQuestionNumber {
            get {
                return ResourceManager.GetString("TableHeaderQuestionNumber", resourceCulture);
            }
        }
        
        public static string TableHeaderQuestionSet {
            get {
                return ResourceManager.GetString("TableHeaderQuestionSet", resourceCulture);
            }
        }
        
        public static string TableHeaderQuestionType {
            get {
                return ResourceManager.GetString("TableHeaderQuestionType", resourceCulture);
            }
        }
        
        public static string TableHeaderSection {
            get {
                return ResourceManager.GetString("TableHeaderSection", resourceCulture);
            }
        }
        
        public static string Text_ActivateInstruction {
            get {
                return ResourceManager.GetString("Text_ActivateInstruction", resourceCulture);
            }
        }
        
        public static string Text_Activation {
            get {
                return ResourceManager.GetString("Text_Activation", resourceCulture);
            }
        }
        
        public static string Text_ActivationError {
            get {
                return ResourceManager.GetString("Text_ActivationError", resourceCulture);
            }
        }
        
        public static string Text_ActivationLimitsMaximum {
            get {
                return ResourceManager.GetString("Text_ActivationLimitsMaximum", resourceCulture);
            }
        }
        
        public static string Text_ActivationSuccessfull {
            get {
                return ResourceManager.GetString("Text_ActivationSuccessfull", resourceCulture);
            }
        }
        
        public static string Text_CheckInternetConnection {
            get {
                return ResourceManager.GetString("Text_CheckInternetConnection", resourceCulture);
            }
        }
        
        public static string Text_Deactivate_Note_1 {
            get {
                return ResourceManager.GetString("Text_Deactivate_Note_1", resourceCulture);
            }
        }
        
        public static string Text_Deactivate_Note_2 {
            get {
                return ResourceManager.GetString("Text_Deactivate_Note_2", resourceCulture);
            }
        }
        
        public static string Text_Deactivation {
            get {
                return ResourceManager.GetString("Text_Deactivation", resourceCulture);
            }
        }
        
        public static string Text_DefaultSection {
            get {
                return ResourceManager.GetString("Text_DefaultSection", resourceCulture);
            }
        }
        
        public static string Text_EnableContentProtection {
            get {
                return ResourceManager.GetString("Text_EnableContentProtection", resourceCulture);
            }
        }
        
        public static string Text_ErrorFileIsCorrupt {
            get {
                return ResourceManager.GetString("Text_ErrorFileIsCorrupt", resourceCulture);
            }
        }
        
        public static string Text_ErrorFileOpenInDemoMode {
            get {
                return ResourceManager.GetString("Text_ErrorFileOpenInDemoMode", resourceCulture);
            }
        }
        
        public static string Text_ErrorOldAppVersion {
            get {
                return ResourceManager.GetString("Text_ErrorOldAppVersion", resourceCulture);
            }
        }
        
        public static string Text_Exam {
            get {
                return ResourceManager.GetString("Text_Exam", resourceCulture);
            }
        }
        
        public static string Text_ExpirationDateLifetime {
            get {
                return ResourceManager.GetString("Text_ExpirationDateLifetime", resourceCulture);
            }
        }
        
        public static string Text_HaveLostKeyRecoverClicking {
            get {
                return ResourceManager.GetString("Text_HaveLostKeyRecoverClicking", resourceCulture);
            }
        }
        
        public static string Text_HaventKey {
            get {
                return ResourceManager.GetString("Text_HaventKey", resourceCulture);
            }
        }
        
        public static string Text_Importing {
            get {
                return ResourceManager.GetString("Text_Importing", resourceCulture);
            }
        }
        
        public static string Text_ImportingFile {
            get {
                return ResourceManager.GetString("Text_ImportingFile", resourceCulture);
            }
        }
        
        public static string Text_KeyExpired {
            get {
                return ResourceManager.GetString("Text_KeyExpired", resourceCulture);
            }
        }
        
        public static string Text_KeyExpiredText {
            get {
                return ResourceManager.GetString("Text_KeyExpiredText", resourceCulture);
            }
        }
        
        public static string Text_KeyNotFound {
            get {
                return ResourceManager.GetString("Text_KeyNotFound", resourceCulture);
            }
        }
        
        public static string Text_KeyNotFoundText {
            get {
                return ResourceManager.GetString("Text_KeyNotFoundText", resourceCulture);
            }
        }
        
        public static string Text_LicenseInformation {
            get {
                return ResourceManager.GetString("Text_LicenseInformation", resourceCulture);
            }
        }
        
        public static string Text_Min {
            get {
                return ResourceManager.GetString("Text_Min", resourceCulture);
            }
        }
        
        public static string Text_NewTestName {
            get {
                return ResourceManager.GetString("Text_NewTestName", resourceCulture);
            }
        }
        
        public static string Text_PossibleReasons {
            get {
                return ResourceManager.GetString("Text_PossibleReasons", resourceCulture);
            }
        }
        
        public static string Text_Question {
            get {
                return ResourceManager.GetString("Text_Question", resourceCulture);
            }
        }
        
        public static string Text_QuestionDeleteExam {
            get {
                return ResourceManager.GetString("Text_QuestionDeleteExam", resourceCulture);
            }
        }
        
        public static string Text_QuestionDeleteQuestion {
            get {
                return ResourceManager.GetString("Text_QuestionDeleteQuestion", resourceCulture);
            }
        }
        
        public static string Text_QuestionDeleteQuestions {
            get {
                return ResourceManager.GetString("Text_QuestionDeleteQuestions", resourceCulture);
            }
        }
        
        public static string Text_QuestionDeleteQuestionSet {
            get {
                return ResourceManager.GetString("Text_QuestionDeleteQuestionSet", resourceCulture);
            }
        }
        
        public static string Text_QuestionDeleteTestlet {
            get {
                return ResourceManager.GetString("Text_QuestionDeleteTestlet", resourceCulture);
            }
        }
        
        public static string Text_QuestionSaveChanges {
            get {
                return ResourceManager.GetString("Text_QuestionSaveChanges", resourceCulture);
            }
        }
        
        public static string Text_QuestionSet {
            get {
                return ResourceManager.GetString("Text_QuestionSet", resourceCulture);
            }
        }
        
        public static string Text_QuestionUpdateNow {
            get {
                return ResourceManager.GetString("Text_QuestionUpdateNow", resourceCulture);
            }
        }
        
        public static string Text_Step {
            get {
                return ResourceManager.GetString("Text_Step", resourceCulture);
            }
        }
        
        public static string Text_Testlet {
            get {
                return ResourceManager.GetString("Text_Testlet", resourceCulture);
            }
        }
        
        public static string Text_ThankYou {
            get {
                return ResourceManager.GetString("Text_ThankYou", resourceCulture);
            }
        }
        
        public static string Text_ToRenewSubscriptionClick {
            get {
                return ResourceManager.GetString("Text_ToRenewSubscriptionClick", resourceCulture);
            }
        }
        
        public static string Text_YouCanDeactivate {
            get {
                return ResourceManager.GetString("Text_YouCanDeactivate", resourceCulture);
            }
        }
        
        public static string TextAboutWarning {
            get {
                return ResourceManager.GetString("TextAboutWarning", resourceCulture);
            }
        }
        
        public static string TextCheckingInternetConnection {
            get {
                return ResourceManager.GetString("TextCheckingInternetConnection", resourceCulture);
            }
        }
        
        public static string TextCheckingInternetConnection_Detected {
            get {
                return ResourceManager.GetString("TextCheckingInternetConnection_Detected", resourceCulture);
            }
        }
        
        public static string TextCheckingInternetConnection_NotDetected {
            get {
                return ResourceManager.GetString("TextCheckingInternetConnection_NotDetected", resourceCulture);
            }
        }
        
        public static string TextCopyright {
            get {
                return ResourceManager.GetString("TextCopyright", resourceCulture);
            }
        }
        
        public static string TextFeedbackDetails {
            get {
                return ResourceManager.GetString("TextFeedbackDetails", resourceCulture);
            }
        }
        
        public static string TextQuestionDeleteImage {
            get {
                return ResourceManager.GetString("TextQuestionDeleteImage", resourceCulture);
            }
        }
        
        public static string TextRegisteredTo {
            get {
                return ResourceManager.GetString("TextRegisteredTo", resourceCulture);
            }
        }
        
        public static string TextSearchResult {
            get {
                return ResourceManager.GetString("TextSearchResult", resourceCulture);
            }
        }
        
        public static string TextTrial_Limit1 {
            get {
                return ResourceManager.GetString("TextTrial_Limit1", resourceCulture);
            }
        }
        
        public static string TextTrial_Limit2 {
            get {
                return ResourceManager.GetString("TextTrial_Limit2", resourceCulture);
            }
        }
        
        public static string TextTrial_Limit3 {
            get {
                return ResourceManager.GetString("TextTrial_Limit3", resourceCulture);
            }
        }
        
        public static string TextTrial_LimitOff {
            get {
                return ResourceManager.GetString("TextTrial_LimitOff", resourceCulture);
            }
        }
        
        public static string TextTrial_ThisIsTrialBuy {
            get {
                return ResourceManager.GetString("TextTrial_ThisIsTrialBuy", resourceCulture);
            }
        }
        
        public static string TextTrial_TrialVersionLimitations {
            get {
                return ResourceManager.GetString("TextTrial_TrialVersionLimitations", resourceCulture);
            }
        }
        
        public static string TextTrialNeedActivate {
            get {
                return ResourceManager.GetString("TextTrialNeedActivate", resourceCulture);
            }
        }
        
        public static string TextUnableToConnectToServer {
            get {
                return ResourceManager.GetString("TextUnableToConnectToServer", resourceCulture);
            }
        }
        
        public static string TextUnregisteredVersion {
            get {
                return ResourceManager.GetString("TextUnregisteredVersion", resourceCulture);
            }
        }
        
        public static string Title_NewQuestion {
            get {
                return ResourceManager.GetString("Title_NewQuestion", resourceCulture);
            }
        }
        
        public static string Title_UpdateAvailable {
            get {
                return ResourceManager.GetString("Title_UpdateAvailable", resourceCulture);
            }
        }
        
        public static string ToolBarItem_FontMonospaced {
            get {
                return ResourceManager.GetString("ToolBarItem_FontMonospaced", resourceCulture);
            }
        }
        
        public static string ToolBarItem_FontNormal {
            get {
                return ResourceManager.GetString("ToolBarItem_FontNormal", resourceCulture);
            }
        }
        
        public static string ToolBarItem_FontSize {
            get {
                return ResourceManager.GetString("ToolBarItem_FontSize", resourceCulture);
            }
        }
        
        public static string ToolBarItem_FontStyle {
            get {
                return ResourceManager.GetString("ToolBarItem_FontStyle", resourceCulture);
            }
        }
        
        public static string ToolBarItem_Large {
            get {
                return ResourceManager.GetString("ToolBarItem_Large", resourceCulture);
            }
        }
        
        public static string ToolBarItem_NewExam {
            get {
                return ResourceManager.GetString("ToolBarItem_NewExam", resourceCulture);
            }
        }
        
        public static string ToolBarItem_NewQuestion {
            get {
                return ResourceManager.GetString("ToolBarItem_NewQuestion", resourceCulture);
            }
        }
        
        public static string ToolBarItem_Normal {
            get {
                return ResourceManager.GetString("ToolBarItem_Normal", resourceCulture);
            }
        }
        
        public static string ToolBarItem_Small {
            get {
                return ResourceManager.GetString("ToolBarItem_Small", resourceCulture);
            }
        }
        
        public static string Tooltip_DeleteSelectedImage {
            get {
                return ResourceManager.GetString("Tooltip_DeleteSelectedImage", resourceCulture);
            }
        }
        
        public static string Tooltip_Empty_Target_Place {
            get {
                return ResourceManager.GetString("Tooltip_Empty_Target_Place", resourceCulture);
            }
        }
        
        public static string ToolTip_InsertExamText {
            get {
                return ResourceManager.GetString("ToolTip_InsertExamText", resourceCulture);
            }
        }
        
        public static string ToolTip_InsertQuestionText {
            get {
                return ResourceManager.GetString("ToolTip_InsertQuestionText", resourceCulture);
            }
        }
        
        public static string ToolTip_StartConversion {
            get {
                return ResourceManager.GetString("ToolTip_StartConversion", resourceCulture);
            }
        }
        
        public static string TooltipNewExam {
            get {
                return ResourceManager.GetString("TooltipNewExam", resourceCulture);
            }
        }
        
        public static string TooltipNewQSet {
            get {
                return ResourceManager.GetString("TooltipNewQSet", resourceCulture);
            }
        }
        
        public static string TooltipNewQuestion {
            get {
                return ResourceManager.GetString("TooltipNewQuestion", resourceCulture);
            }
        }
        
        public static string TooltipNewTestlet {
            get {
                return ResourceManager.GetString("TooltipNewTestlet", resourceCulture);
            }
        }
        
        public static string TrialEnded {
            get {
                return ResourceManager.GetString("TrialEnded", resourceCulture);
            }
        }
        
        public static string UnableOpenPDFFile {
            get {
                return ResourceManager.GetString("UnableOpenPDFFile", resourceCulture);
            }
        }
        
        public static string UrlDownload {
            get {
                return ResourceManager.GetString("UrlDownload", resourceCulture);
            }
        }
        
        public static string UrlOrder {
            get {
                return ResourceManager.GetString("UrlOrder", resourceCulture);
            }
        }
        
        public static string UrlSupport {
            get {
                return ResourceManager.GetString("UrlSupport", resourceCulture);
            }
        }
        
        public static string UrlWebSite {
            get {
                return ResourceManager.GetString("UrlWebSite", resourceCulture);
            }
        }
        
        public static string Warning_DeleteSection {
            get {
                return ResourceManager.GetString("Warning_DeleteSection", resourceCulture);
            }
        }
        
        public static string WindowTitleAbout {
            get {
                return ResourceManager.GetString("WindowTitleAbout", resourceCulture);
            }
        }
        
        public static string WindowTitleActivation {
            get {
                return ResourceManager.GetString("WindowTitleActivation", resourceCulture);
            }
        }
        
        public static string WindowTitleFeedback {
            get {
                return ResourceManager.GetString("WindowTitleFeedback", resourceCulture);
            }
        }
        
        public static string WindowTitleImages {
            get {
                return ResourceManager.GetString("WindowTitleImages", resourceCulture);
            }
        }
        
        public static string WindowTitleImportEditor {
            get {
                return ResourceManager.GetString("WindowTitleImportEditor", resourceCulture);
            }
        }
        
        public static string WindowTitleMain {
            get {
                return ResourceManager.GetString("WindowTitleMain", resourceCulture);
            }
        }
        
        public static string WindowTitlePDFImport {
            get {
                return ResourceManager.GetString("WindowTitlePDFImport", resourceCulture);
            }
        }
        
        public static string WindowTitleProgress {
            get {
                return ResourceManager.GetString("WindowTitleProgress", resourceCulture);
            }
        }
        
        public static string WindowTitleSearch {
            get {
                return ResourceManager.GetString("WindowTitleSearch", resourceCulture);
            }
        }
        
        public static string WindowTitleSection {
            get {
                return ResourceManager.GetString("WindowTitleSection", resourceCulture);
            }
        }
        
        public static string WindowTitleTrial {
            get {
                return ResourceManager.GetString("WindowTitleTrial", resourceCulture);
            }
        }
    }
}
