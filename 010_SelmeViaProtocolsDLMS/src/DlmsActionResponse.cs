/*
 * Pairs an action result with an optional data result and renders both as one comma-separated
 * line.
 */
namespace SelmeVia.Protocols.DLMS
{
  public class DlmsActionResponse
  {
    private DlmsTypeActionResult _ActionResult;
    public DlmsActionResponse(DlmsTypeActionResult actionResult, DlmsDataResult dataResult)
    {
      _ActionResult = actionResult;
      DataResult = dataResult;
    }

    /// <summary>
    /// DataResult stays null here, so ToString prints only the action result.
    /// </summary>
    public DlmsActionResponse(DlmsTypeActionResult actionResult) : this(actionResult, null)
    {
    }

    public DlmsTypeActionResult ActionResult
    {
      get { return _ActionResult; }
    }

    public DlmsDataResult DataResult { get; set;}

    public override string? ToString()
    {
      string s = ActionResult.ToString();
      if (DataResult!=null)
      {
        s= s + $", {DataResult.DataAccessResult.ToString()}";
        // A null payload or a DlmsTypeNull value is left out, so the text ends at the access
        // result.
        if (DataResult.Data != null && !(this.DataResult.Data is DlmsTypeNull))
          s = s + $", {DataResult.Data.ToString()}";
      }

      return s;
    }
  }
}
