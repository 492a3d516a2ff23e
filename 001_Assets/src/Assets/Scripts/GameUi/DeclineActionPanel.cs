/*
 * An XPanel that adds a single ProxyButton field.
 */
using BrisaTec.Util;
using UnityEngine;


namespace BrisaTec.Ccg
{
  public class DeclineActionPanel : XPanel
  {
    public ProxyButton Button;
  }
}
