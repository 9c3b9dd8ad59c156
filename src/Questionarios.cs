/*
 * Questionnaires and cancellation reasons, stored in two ways. A school year's questionnaires are
 * one serialised list kept through ObjectPressister under a key built from the year. Cancellation
 * reasons are DB records, filtered by their active flag. QuestionarioDefault builds the starting
 * set: one questionnaire holding a single-answer structure question.
 */
using System.Collections.Generic;
using System.Linq;

namespace PAAServices.Questionarios
{
    public enum TipoDeResposta
    {
        RespostaUnica,
        OpcaoMultipla
    }

    /// <summary>
    /// Fixed IDs for the proposal questionnaire and its structure question, used both by the
    /// default set and by lookups.
    /// </summary>
    public static class Proposta
    {
        public const string ID = "Proposta";
        public const string Estrutura = "Proposta.Estrutura";
    }

    public class Pergunta
    {
        public string ID { get; set; }
        public TipoDeResposta TipoDeResposta { get; set; }
        public string IDLigacaoPergunta { get; set; }
    }

    public class Questionario
    {
        public string ID { get; set; }
        public List<Pergunta> Perguntas { get; set; }
    }

    public class MotivoCancelamento
    {
        public int Id { get; set; }
        public string Texto { get; set; }
        public bool Ativo { get; set; }
        public bool Oficial { get; set; }
    }

    public static class QuestionarioService
    {
        /// <summary>
        /// Builds a new list on each call, so a caller can change or save it without affecting
        /// later defaults.
        /// </summary>
        public static List<Questionario> QuestionarioDefault()
        {
            return new List<Questionario>
            {
                new Questionario
                {
                    ID = Proposta.ID,
                    Perguntas = new List<Pergunta> { new Pergunta { ID = Proposta.Estrutura, TipoDeResposta = TipoDeResposta.RespostaUnica } }
                }
            };
        }

        public static List<Questionario> Get(int anoLetivo)
        {
            // A year with nothing stored gives an empty list, not null.
            return ObjectPressister.DeSerializeModel<List<Questionario>>(Chave(anoLetivo)) ?? new List<Questionario>();
        }

        public static void Save(List<Questionario> questionarios, int anoLetivo)
        {
            // The whole list goes under one key per year, so saving replaces everything Get
            // returns for that year, not single questionnaires.
            ObjectPressister.SerializeModel(questionarios, Chave(anoLetivo));
        }

        public static List<MotivoCancelamento> GetMotivos(bool incluirInativos)
        {
            return DB.Query<MotivoCancelamento>()
                .Where(x => incluirInativos || x.Ativo)
                .ToList();
        }

        public static void Save(MotivoCancelamento motivo)
        {
            DB.Save(motivo, motivo.Id);
        }

        static string Chave(int anoLetivo)
        {
            // For example, year 2025 gives the key Questionarios_2025.
            return "Questionarios_" + anoLetivo;
        }
    }
}
