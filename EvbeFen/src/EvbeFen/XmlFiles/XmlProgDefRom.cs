/*
 * Plain data record for one Rom entry: a string id and four numbers.
 */
namespace EvbeFen.XmlFiles
{
    public class XmlProgDefRom
    {
        public string CalId { get; set; }
        public uint StdSum { get; set; }
        public int ProgGroup { get; set; }
        public uint RegLoc { get; set; }
        public uint LicLoc { get; set; }
    }
}
