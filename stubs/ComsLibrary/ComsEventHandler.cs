/*
 * Stand-in for the ComsLibrary delegate that the link's events use.
 */
using System;

namespace ComsLibrary.Connection
{
    public delegate void ComsEventHandler(object sender, EventArgs e);
}
