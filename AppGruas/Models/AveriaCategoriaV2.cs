/*
 * Category record: a numeric Id, the Categoria text and a byte Anulado value.
 */
namespace AppGruas.Models
{
    public class AveriaCategoriaV2
    {
        public int Id { get; set; }
        public string Categoria { get; set; }
        public byte Anulado { get; set; }
    }
}
