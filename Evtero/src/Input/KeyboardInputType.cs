using System;

namespace Evtero.Input
{
    //
    // Summary:
    //     Defines the types of software keyboards that can be requested.
    public enum KeyboardInputType
    {
        //
        // Summary:
        //     Indicates that the system default text type should be used.
        Default = 0,
        //
        // Summary:
        //     A virtual keyboard set to support email entry should be requested.
        Email = 3,
        //
        // Summary:
        //     A virtual keyboard set to support numerical entry should be requested.
        Number = 4,
        //
        // Summary:
        //     A virtual keyboard set to support phone number entry should be requested.
        PhoneNumber = 5,
        //
        // Summary:
        //     A virtual keyboard set to support text entry should be requested.
        Text = 1,
        //
        // Summary:
        //     A virtual keyboard set to support URI address entry should be requested.
        Uri = 2
    }
}
