/*
 * Annual plans, read and saved through DB. GetByAnoLetivo looks a plan up by its school year.
 */
using System.Collections.Generic;
using System.Linq;

namespace PAAServices.PlanosAnuais
{
    public class PlanoAnual
    {
        public int Id { get; set; }
        public int AnoLetivo { get; set; }
        public bool DisponovelParaConsulta { get; set; }
        public bool DisponovelParaCalendario { get; set; }
    }

    public static class PlanoAnualService
    {
        public static List<PlanoAnual> Get()
        {
            return DB.Query<PlanoAnual>();
        }

        public static PlanoAnual GetByAnoLetivo(int anoLetivo)
        {
            // Loads every plan and returns the first one whose year matches, or null if none does.
            // If two plans share a year, the one DB.Query lists first wins.
            return Get().FirstOrDefault(x => x.AnoLetivo == anoLetivo);
        }

        public static void Save(PlanoAnual plano)
        {
            DB.Save(plano, plano.Id);
        }
    }
}
