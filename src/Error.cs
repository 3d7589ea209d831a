/*
 * Bundles what a message box needs (player, title, text, button labels and icon) plus the pending
 * async result and the Requested and Show flags; Buttons starts null.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Drop_Zone
{
    //=================================
    //  Error//////////////////////////
    //=================================
    class error
    {
        public PlayerIndex Player;
        public IAsyncResult Result;
        public bool Requested;
        public bool Show;
        public string Title;
        public string Text;
        public List<string> Buttons;
        public MessageBoxIcon Alert;
    }
}
