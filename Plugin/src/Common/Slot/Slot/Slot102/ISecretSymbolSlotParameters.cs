/*
 * Declares secret symbol settings, including an icon id, entry, offset, a substitute delay and a
 * function mapping a secret value to an icon.
 */
using System;

namespace Plugin.Common.Slot.Slot.Slot102
{

    internal interface ISecretSymbolSlotParameters 
    {
        int SecretIconId { get; }

        int SecretIconsEntry { get; }

        int SecretIconsOffset { get; }

        float SubstituteDelay { get; }

        Func<int, int> SecretToIcon { get; }
    }
}
