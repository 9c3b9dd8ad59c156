/*
 * Activities of an annual plan, each with a number and a planned or cancelled state. Get lists one
 * plan's activities through DB, and Save numbers an unnumbered activity from them before storing
 * it.
 */
using System.Collections.Generic;
using System.Linq;

namespace PAAServices.Atividades
{
    public enum EstadoAtividade
    {
        Planeada,
        Cancelada
    }

    public class Atividade
    {
        public int Id { get; set; }
        public int PlanoAnualId { get; set; }
        public int Numero { get; set; }
        public EstadoAtividade EstadoAtivade { get; set; }
    }

    public static class AtividadeService
    {
        public static List<Atividade> Get(int planoAnualId)
        {
            return DB.Query<Atividade>()
                .Where(x => x.PlanoAnualId == planoAnualId)
                .ToList();
        }

        /// <summary>
        /// Example: if the plan's activities have numbers 1 and 3, an unnumbered one gets 4. If the
        /// plan has none, DefaultIfEmpty gives 0, so the first gets 1.
        /// </summary>
        public static void Save(Atividade atividade)
        {
            // An unnumbered activity takes the next number of its plan, so numbers follow the
            // save order.
            if (atividade.Numero == 0)
                atividade.Numero = Get(atividade.PlanoAnualId).Select(x => x.Numero).DefaultIfEmpty().Max() + 1;
            DB.Save(atividade, atividade.Id);
        }
    }
}
