/*
 * Bundles the target document and web text view passed to the constructor with a document
 * definition supplied later, exposing them through virtual getters.
 */
using core.sybeTor.library;
using core.sybeTor.library.util;
using core.melreTor.webTextView;
namespace core.melreTor.util
{
  class otFileOpenAttempt: core.talleVia.prideDexs.otObject , IFileOpenAttempt
  {
    protected otWebTextView mTargetWebTextView = null;
    protected core.sybeTor.library.otDocument mTargetDocument = null;
    /// <summary>
    /// Stays null until SetRelevantDocumentDefinition is called.
    /// </summary>
    protected DocumentDefinition mDocDef = null;
    
    /// <summary>
    /// Forwards to the virtual getter, so a subclass override also reaches callers using the
    /// interface.
    /// </summary>
    IDocument IFileOpenAttempt.GetTargetDocument()
    {
      return GetTargetDocument();
    }

    private void convHelper()
    {

    }

    public otFileOpenAttempt(otDocument targetDoc, otWebTextView webTextView)
    {
      mTargetDocument = targetDoc;
      mTargetWebTextView = webTextView;
    }
    
    public virtual void SetRelevantDocumentDefinition(DocumentDefinition docDef)
    {
      mDocDef = docDef;
    }
    
    public virtual core.melreTor.webTextView.otWebTextView GetTargetWebTextView()
    {
      return mTargetWebTextView;
    }

    public virtual core.sybeTor.library.otDocument GetTargetDocument()
    {
      return mTargetDocument;
    }

    /// <summary>
    /// Returns the definition stored by SetRelevantDocumentDefinition, or null if none was set.
    /// </summary>
    public virtual DocumentDefinition GetRelevantDRMPolicy()
    {
      return mDocDef;
    }
  }
}
