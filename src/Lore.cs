/*
 * Holds a short story, a squad's radio transmission calling orbital fire onto its own position, as
 * a single compile-time constant with no logic around it.
 */
namespace UESOrbitalBombardment;

/// <summary>
/// Static and internal, so the text is reachable from anywhere in this assembly without creating an
/// instance.
/// </summary>
internal static class Lore {
 /// <summary>
 /// Blank lines between paragraphs are written as double \n escapes, and dialogue uses escaped
 /// quotes, so the text reads as line-broken prose wherever it is shown.
 /// </summary>
 internal const string Text = "UES ORBITAL FIRE SUPPORT\nRECOVERED FIELD TRANSMISSION // SQUAD 04\n\nThe cargo hauler had stopped burning. That was the only good news.\n\nThree Commandos lay behind its split hull. One watched the ridge. One pressed a dressing against his leg. The third kept turning a dial on a radio that had answered nothing but static for the last eleven minutes.\n\nSomething heavy struck the other side of the hull. Then another. The metal bent inward.\n\n\"UES, this is Squad Four. We are pinned down. Requesting orbital support.\"\n\nStatic.\n\n\"We cannot withdraw. Sending our position.\"\n\nA voice broke through, calm enough to sound out of place.\n\n\"Squad Four, your marker is on your own position. Confirm.\"\n\nThe Commando looked at the torn hull. At the dressing. At the last few rounds on his ammunition counter.\n\n\"Confirmed. Put it around us.\"\n\n\"Copy. Heads down.\"\n\nThe sky opened in thin white lines.\n\nThe first strike took the ridge. The next two landed beyond the hauler. Then the whole valley shook, one impact after another, until the pounding on the hull disappeared beneath the thunder.\n\nWhen it stopped, the radio was still hissing.\n\n\"Squad Four. Report.\"\n\nThe wounded Commando started laughing. The one watching the ridge finally lowered his rifle.\n\n\"Still here, UES.\"\n\n\"We see you.\"";
}
