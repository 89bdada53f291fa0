/*
 * Holds up to four driver photos as byte arrays, linked to an averia record through Id_ave as well
 * as its own Id.
 */
namespace AppGruas
{
    public class AveriaFotoV2
    {
        public int Id { get; set; }
        public int Id_ave { get; set; }
        public byte[] ConductorFoto1 { get; set; }
        public byte[] ConductorFoto2 { get; set; }
        public byte[] ConductorFoto3 { get; set; }
        public byte[] ConductorFoto4 { get; set; }
    }
}
