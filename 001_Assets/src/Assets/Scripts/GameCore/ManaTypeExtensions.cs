namespace BrisaTec.Ccg
{
    public static class ManaTypeExtensions
    {
        //Mana pips are a font and need to be specified in the string with the proper character
        public static readonly ManaTypeTextMappingEntry[] ManaTypeToTextEntry = new ManaTypeTextMappingEntry[7];
        static void AddEntry(ManaType manaType, char charCode, string localizationMatch)
        {
            var entry = new ManaTypeTextMappingEntry(manaType, charCode, localizationMatch);
            ManaTypeToTextEntry[(int) manaType] = entry;
        }
        
        /// <summary>
        /// The pip characters must stay clear of codes 16 to 19 (see the warning below).
        /// </summary>
        static ManaTypeExtensions()
        {
            // WARNING: charcodes 16,17,18,19 - i.e. '\u0010', '\u0011', '\u0012', '\u0013' - are used for the different display modes
            // of the required resource HUD display in PowerDisplayer.
            AddEntry(ManaType.Clear , '\u0001', "%ManaC");
            AddEntry(ManaType.Blue  , '\u0002', "%ManaB");
            AddEntry(ManaType.Yellow, '\u0003', "%ManaY");
            AddEntry(ManaType.Red   , '\u0004', "%ManaR");
            AddEntry(ManaType.Green , '\u0005', "%ManaG");
            AddEntry(ManaType.Orange, '\u0006', "%ManaO");
            AddEntry(ManaType.Purple, '\u0007', "%ManaP");
        }
    }

    public class ManaTypeTextMappingEntry
    {
        public readonly ManaType ManaType;
        public readonly char CharCode;
        
        //The formatted text that would need to be placed in a string. It uses the color controlling characters \\2 for starting color and \\0 for default color.
        //It also includes the mana type pip character. These characters are placed into a mana type icon font that is available and mapped in CCG.
        public string FormattedCharCode => $"\\2{CharCode}\\0";
        
        //Find the string in question to be localized. Currently these are represented by CSV file values.
        public readonly string LocalizationMatch;

        public ManaTypeTextMappingEntry(ManaType manaType, char charCode, string localizationMatch)
        {
            ManaType = manaType;
            CharCode = charCode;
            LocalizationMatch = localizationMatch;
        }
    }
}
