namespace ARM.DetailVocListForms { public class DetailVocList : System.Windows.Forms.Form { public DetailVocList(bool a, bool b, bool c){} } }
