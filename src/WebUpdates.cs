/*
 * Defines numbered data update steps V17 to V23, each deriving from UpdateBase and supplying a
 * Portuguese Description, a VersionNumber and a Run body that changes stored data through the
 * service classes. Each Run loads records, returns early when there is nothing to change, edits
 * them in memory and saves them back. Any exception is rethrown unchanged, so a failing step
 * reaches whatever invokes Run. Several steps target fixed school years (after 2017, 2023, 2024,
 * 2025) or one fixed SMTP host name.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using MilaLia.Core;
using MilaLia.Core.Extensions;
using MilaLia.Core.Shared;
using PAAServices.PlanosAnuais;
using PAAServices.Questionarios;
using SisoDb;
using SisoDb.Sql2005;
using System.ComponentModel;
using PAAServices.DadosEscola;
using PAAServices.Atividades;

namespace PAAServices
{
	internal class V17 : UpdateBase
	{
		protected override string Description
		{
			get { return "Altera tipo de resposta da pergunta de Estrutura para multiplas respostas."; }
		}

		protected override int VersionNumber
		{
			get { return 17; }
		}

		protected override void Run()
		{
            try
            {
                // Only plans for years after 2017 are touched; if there are none, the step ends
                // before loading any questionnaires.
                var planos = PlanoAnualService.Get()
                    .Where(x => x.AnoLetivo > 2017)
                    .ToList();
                if (planos.Any() == false)
                    return;
                var defaultQuestionario = QuestionarioService.QuestionarioDefault()
                    .FirstOrDefault(x => x.ID == Proposta.ID);
                var pergunta = defaultQuestionario?.Perguntas.FirstOrDefault(x => x.ID == Proposta.Estrutura);
                foreach (var plano in planos)
                {
                    // Each year's questionnaires are loaded and saved as a whole list, so changing
                    // the Estrutura question of the Proposta questionnaire means saving that
                    // year's full list.
                    var questionarios = QuestionarioService.Get(plano.AnoLetivo);
                    var questionario = questionarios.FirstOrDefault(x => x.ID == Proposta.ID);
                    if(questionario != null) 
                    {
                        var perguntaProposta = questionario.Perguntas.FirstOrDefault(x => x.ID == Proposta.Estrutura);
                        if(perguntaProposta != null) 
                        {
                            // The type is set to multiple choice only when both the questionnaire
                            // and the question exist for that year; years missing either one are
                            // skipped without a save.
                            perguntaProposta.TipoDeResposta = TipoDeResposta.OpcaoMultipla;
                            QuestionarioService.Save(questionarios, plano.AnoLetivo);
                        }
                    }
                }
            }
            catch 
            {
                // Passed on so the runner does not record this version and runs the step again.
                throw;
            }
		}
	}

	internal class V18 : UpdateBase
	{
		protected override string Description
		{
			get { return "Adiciona motivos por defeito."; }
		}

		protected override int VersionNumber
		{
			get { return 18; }
		}

		protected override void Run()
		{
            try
            {
                // The step runs only if GetMotivos(true) returns nothing, so running it again
                // after the defaults exist adds no duplicates.
                if (QuestionarioService.GetMotivos(true)
                    .Any())
                    return;
                var textos = new List<string>();
                textos.Add("Indisponibilidade de recursos externos");
                textos.Add("Indisponibilidade de recursos internos");
                textos.Add("Condições climatéricas adversas");
                textos.Add("Substituição por outra atividade");
                textos.Add("Outro");
                foreach (var texto in textos) 
                {
                    // Each default reason is saved separately as active and official. If a save
                    // throws partway, the earlier texts stay stored, and a rerun finds them and
                    // adds none.
                    QuestionarioService.Save(new MotivoCancelamento()
                        {
                            Ativo = true,
                            Oficial = true,
                            Texto = texto
                        });
                }
            }
            catch 
            {
                // Passed on so the runner does not record this version and runs the step again.
                throw;
            }
		}
	}

	internal class V19 : UpdateBase
	{
		protected override string Description
		{
			get { return "Preenche numeração das atividades."; }
		}

		protected override int VersionNumber
		{
			get { return 19; }
		}

		protected override void Run()
		{
            try
            {
                // Only the 2023 school year is handled; if it has no plan or no activities, the
                // step ends.
                var plano = PlanoAnualService.GetByAnoLetivo(2023);
                if (plano == null)
                    return;
                var atividades = AtividadeService.Get(plano.Id);
                if (atividades == null || atividades.Any() == false)
                    return;
                // Activities are saved in ascending Id order. Only those with Numero 0 that are
                // not cancelled reach Save, and this step sets no field itself, leaving any change
                // to AtividadeService.Save.
                foreach (var atividade in atividades.OrderBy(x => x.Id)) 
                {
                    if (atividade.Numero == 0 && atividade.EstadoAtivade != EstadoAtividade.Cancelada)
                    {
                        AtividadeService.Save(atividade);
                    }
                }
            }
            catch
            {
                // Passed on so the runner does not record this version and runs the step again.
                throw;
            }
		}
	}

	internal class V20 : UpdateBase
	{
		protected override string Description
		{
			get { return "Cria campo para disponibilizar plano para o calendário."; }
		}

		protected override int VersionNumber
		{
			get { return 20; }
		}

		protected override void Run()
		{
            try
            {
                var planos = PlanoAnualService.Get();
                // Picks the first plan with the largest AnoLetivo. With no plans, FirstOrDefault
                // never evaluates the predicate or Max and gives null, so the early return covers
                // an empty list.
                var planoMaisRecente = planos.FirstOrDefault(x => x.AnoLetivo == planos.Max(f => f.AnoLetivo));
                if (planoMaisRecente == null)
                    return;
                // Copies the consulta flag to the calendar flag on that single plan; older plans
                // keep whatever value they had.
                planoMaisRecente.DisponovelParaCalendario = planoMaisRecente.DisponovelParaConsulta;
                PlanoAnualService.Save(planoMaisRecente);
            }
            catch
            {
                // Passed on so the runner does not record this version and runs the step again.
                throw;
            }
		}
	}

	internal class V21 : UpdateBase
	{
		protected override string Description
		{
			get { return "Atualiza servidor smtp exemplo."; }
		}

		protected override int VersionNumber
		{
			get { return 21; }
		}

		protected override void Run()
		{
            try
            {
                var dadosEscola = DadosEscolaService.Get();
                // Only an exact match on the old host name is replaced, so a custom server or an
                // already updated value is left as it is.
                if (dadosEscola.SMTP != "smtp-old.example")
                    return;
                dadosEscola.SMTP = "mail.vendor.example";
                DadosEscolaService.Save(dadosEscola);
            }
            catch
            {
                // Passed on so the runner does not record this version and runs the step again.
                throw;
            }
		}
	}

    internal class V22 : UpdateBase
    {
        protected override string Description
        {
            get { return "Limpa perguntas sem pai."; }
        }

        protected override int VersionNumber
        {
            get { return 22; }
        }

        protected override void Run()
        {
            try
            {
                var ano = 2024;
                var questionarios = QuestionarioService.Get(ano);
                if(questionarios.Any()) 
                {
                    // Questions from all of the year's questionnaires are pooled, so a link counts
                    // as valid when its target exists in any questionnaire, not only its own.
                    var perguntas = questionarios.SelectMany(x => x.Perguntas)
                        .ToList();
                    // Pergunta que tem ligacao a outra mas ela não existe.
                    var ligacoesError = perguntas.FindAll(x => !string.IsNullOrEmpty(x.IDLigacaoPergunta));
                    foreach (var ligacaoError in ligacoesError)
                    {
                        // A question whose IDLigacaoPergunta names no pooled question is removed
                        // by its ID from every questionnaire. The pool is not rebuilt after
                        // removals, so a question linked to one removed here survives. For
                        // example, if C links to B and B links to a missing A, only B is removed.
                        if (perguntas.Any(x => x.ID == ligacaoError.IDLigacaoPergunta) == false)
                            questionarios.ForEach(x =>
                            {
                                x.Perguntas.RemoveAll(f => f.ID == ligacaoError.ID);
                            });
                    }
                }
                // Save runs even when the year had no questionnaires, writing back the list as it
                // was loaded.
                QuestionarioService.Save(questionarios, ano);
            }
            catch
            {
                // Passed on so the runner does not record this version and runs the step again.
                throw;
            }
        }
    }

    internal class V23 : UpdateBase
    {
        protected override string Description
        {
            get { return "Limpa perguntas sem pai."; }
        }

        protected override int VersionNumber
        {
            get { return 23; }
        }

        protected override void Run()
        {
            try
            {
                // Same cleanup as V22, applied to the 2025 questionnaires.
                var ano = 2025;
                var questionarios = QuestionarioService.Get(ano);
                if (questionarios.Any())
                {
                    var perguntas = questionarios.SelectMany(x => x.Perguntas)
                        .ToList();
                    // Pergunta que tem ligacao a outra mas ela não existe.
                    var ligacoesError = perguntas.FindAll(x => !string.IsNullOrEmpty(x.IDLigacaoPergunta));
                    foreach (var ligacaoError in ligacoesError)
                    {
                        if (perguntas.Any(x => x.ID == ligacaoError.IDLigacaoPergunta) == false)
                            questionarios.ForEach(x =>
                            {
                                x.Perguntas.RemoveAll(f => f.ID == ligacaoError.ID);
                            });
                    }
                }
                QuestionarioService.Save(questionarios, ano);
            }
            catch
            {
                // Passed on so the runner does not record this version and runs the step again.
                throw;
            }
        }
    }

}
