/*
 * Keeps the school's data as a single record: Get returns the first stored one, or a new unsaved
 * instance with Id 0 when none exists.
 */
using System.Linq;

namespace PAAServices.DadosEscola
{
    public class DadosDaEscola
    {
        public int Id { get; set; }
        public string SMTP { get; set; }
    }

    public static class DadosEscolaService
    {
        public static DadosDaEscola Get()
        {
            return DB.Query<DadosDaEscola>().FirstOrDefault() ?? new DadosDaEscola();
        }

        public static void Save(DadosDaEscola dados)
        {
            DB.Save(dados, dados.Id);
        }
    }
}
