namespace ARM
{
    /// <summary>ErrForm (005, in Core): the message without details that the mnemoschemes show.</summary>
    public partial class ErrForm
    {
        public ErrForm(string title, string errmsg)
        {
            this.Init(title, errmsg, null, false);
        }
    }
}
