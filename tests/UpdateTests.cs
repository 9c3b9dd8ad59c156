/*
 * Tests the update run against the shared database. The first test seeds plans, questionnaires,
 * activities and school data at version 0, runs every step once, checks each step's effect, and
 * checks that a second run does nothing. The second test checks that a run that fails leaves the
 * recorded version unchanged. The third checks the active filter on cancellation reasons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MilaLia.Core;
using MilaLia.Core.Shared.Enumerados;
using PAAServices.Atividades;
using PAAServices.DadosEscola;
using PAAServices.PlanosAnuais;
using PAAServices.Questionarios;
using Xunit;

namespace PAAServices.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void RunUpdatesAplicaCadaPassoUmaVez()
        {
            DB.ResetData();
            // Version 0 makes every step newer than the recorded one, so all of them run.
            ObjectPressister.SerializeModel("0", UpdateBase.VersionKey);
            foreach (var ano in new[] { 2017, 2018, 2023, 2024, 2025 })
                PlanoAnualService.Save(new PlanoAnual { AnoLetivo = ano, DisponovelParaConsulta = ano == 2025 });
            foreach (var ano in new[] { 2017, 2018 })
                QuestionarioService.Save(QuestionarioService.QuestionarioDefault(), ano);
            foreach (var ano in new[] { 2024, 2025 })
            {
                var perguntas = new List<Pergunta>
                {
                    new Pergunta { ID = "A" },
                    new Pergunta { ID = "B", IDLigacaoPergunta = "A" },
                    new Pergunta { ID = "C", IDLigacaoPergunta = "Inexistente" }
                };
                QuestionarioService.Save(new List<Questionario> { new Questionario { ID = "Q", Perguntas = perguntas } }, ano);
            }
            var plano2023 = PlanoAnualService.GetByAnoLetivo(2023);
            // Inserting through a session skips AtividadeService.Save, so these activities keep
            // Numero 0 until an update step handles them.
            using (var session = DB.GetSession())
                foreach (var estado in new[] { EstadoAtividade.Planeada, EstadoAtividade.Cancelada, EstadoAtividade.Planeada })
                    session.Insert(new Atividade { PlanoAnualId = plano2023.Id, EstadoAtivade = estado });
            DadosEscolaService.Save(new DadosDaEscola { SMTP = "smtp-old.example" });

            // Seven steps are expected to run from version 0.
            Assert.Equal(7, UpdateBase.RunUpdates().Count);

            Assert.Equal(TipoDeResposta.RespostaUnica, Estrutura(2017));
            Assert.Equal(TipoDeResposta.OpcaoMultipla, Estrutura(2018));
            Assert.Equal(5, QuestionarioService.GetMotivos(true).Count);
            // Expected: the two planned activities get 1 and 2 in the order Get returns them, and
            // the cancelled one keeps 0.
            Assert.Equal(new[] { 1, 0, 2 }, AtividadeService.Get(plano2023.Id).Select(x => x.Numero));
            Assert.True(PlanoAnualService.GetByAnoLetivo(2025).DisponovelParaCalendario);
            Assert.Equal("mail.vendor.example", DadosEscolaService.Get().SMTP);
            // Question C links to a question that does not exist and is expected to be removed. B,
            // which links to A, stays.
            foreach (var ano in new[] { 2024, 2025 })
                Assert.Equal(new[] { "A", "B" }, QuestionarioService.Get(ano).Single().Perguntas.Select(x => x.ID));
            // Each step's version was recorded as it finished, so a second run finds nothing
            // newer.
            Assert.Empty(UpdateBase.RunUpdates());
        }

        [Fact]
        public void PassoQueFalhaNaoFicaGravado()
        {
            // Recording version 16 means only steps above 16 would run.
            ObjectPressister.SerializeModel("16", UpdateBase.VersionKey);
            // The document store goes missing while the steps run.
            DB.GetConnection();
            // With the document table renamed, the steps' reads and writes of documents fail
            // partway through the run.
            SQL.X(BdItem.PAAsService, "rename table SisoDocuments to SisoDocumentsFora", SQL.EmptyParam);
            try
            {
                Assert.ThrowsAny<Exception>(() => UpdateBase.RunUpdates());
            }
            finally
            {
                // Restored in finally, so later tests find the table even when the assertion
                // fails.
                SQL.X(BdItem.PAAsService, "rename table SisoDocumentsFora to SisoDocuments", SQL.EmptyParam);
            }
            // The version is written only after a step completes, so the failed run leaves 16 in
            // place.
            Assert.Equal("16", ObjectPressister.DeSerializeModel<string>(UpdateBase.VersionKey));
        }

        [Fact]
        public void GetMotivosSoIncluiInativosComOFlag()
        {
            var motivo = new MotivoCancelamento { Texto = "Teste inativo", Ativo = false };
            QuestionarioService.Save(motivo);
            // An inactive reason must be left out when inactive ones are not asked for, and
            // included when they are.
            Assert.DoesNotContain(QuestionarioService.GetMotivos(false), x => x.Id == motivo.Id);
            Assert.Contains(QuestionarioService.GetMotivos(true), x => x.Id == motivo.Id);
        }

        /// <summary>
        /// Reads the answer type of the structure question in a year's proposal questionnaire.
        /// Single throws if either one is missing or appears twice.
        /// </summary>
        static TipoDeResposta Estrutura(int ano)
        {
            return QuestionarioService.Get(ano).Single(x => x.ID == Proposta.ID)
                .Perguntas.Single(x => x.ID == Proposta.Estrutura).TipoDeResposta;
        }
    }
}
