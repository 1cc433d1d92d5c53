/*
 * Carries one received data block, its listener, client, source parameters and log callback to
 * additional dispatch.
 */
using System.Collections.Specialized;

using SelmeVia;

namespace SelmeVia.Communication
{
  public class DispatchDataParams
  {

    public Listener Listener;
    public string ClientDescription;
    public NameValueCollection SourceParams;
    public ByteBuffer Data;
    public AddDispatchMessage AddLogLine;

  }

}
