/*
 * Hosts the store inside a band panel: showing the band creates the store panel under Container
 * and passes it the same param, and hiding the band closes that store panel.
 */
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class StoreBandPanel : XBandPanel<StoreBandPanel>
    {
        public Transform Container;

        public override void Show( bool immediate = false, object param = null )
        {
            base.Show( immediate, param );

            if ( XDebug.Verify( Container != null ) )
            {
                StorePanel.InstantiateAndShow( Container, true, param );
            }
        }

        public override void Hide( bool immediate = false )
        {
            base.Hide( immediate );

            // Also close store panel
            if ( StorePanel.IsInstantiated )
            {
                // Runs after the base hide, and only when a store panel exists.
                StorePanel.Instance.Close( true );
            }
        }
    }
}
