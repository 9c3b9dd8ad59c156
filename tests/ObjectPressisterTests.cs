/*
 * Tests ObjectPressister's keyed storage. A value saved under a key reads back, and saving again
 * under the same key replaces it. A key never saved reads as null. A read given a moment returns
 * the value only if it was saved after that moment.
 */
using System;
using PAAServices.PlanosAnuais;
using Xunit;

namespace PAAServices.Tests
{
    public class ObjectPressisterTests
    {
        [Fact]
        public void GuardaLeEReescreve()
        {
            // A new GUID per run keeps this test from reading rows left by earlier runs.
            var chave = "Teste_" + Guid.NewGuid();
            ObjectPressister.SerializeModel(new PlanoAnual { AnoLetivo = 2030 }, chave);
            Assert.Equal(2030, ObjectPressister.DeSerializeModel<PlanoAnual>(chave).AnoLetivo);

            ObjectPressister.SerializeModel(new PlanoAnual { AnoLetivo = 2031 }, chave);
            Assert.Equal(2031, ObjectPressister.DeSerializeModel<PlanoAnual>(chave).AnoLetivo);
        }

        [Fact]
        public void ChaveInexistenteDaNull()
        {
            Assert.Null(ObjectPressister.DeSerializeModel<PlanoAnual>("Teste_Inexistente"));
        }

        [Fact]
        public void FresherThanComparaComOMomentoDaLinha()
        {
            ObjectPressister.SerializeModel(new PlanoAnual { AnoLetivo = 2030 }, "Teste_Recente");
            // The row was saved just now, which is after a minute ago, so it counts as fresh.
            Assert.NotNull(ObjectPressister.DeSerializeModel<PlanoAnual>("Teste_Recente", DateTime.Now.AddMinutes(-1)));
            // Later on the same day: the row is older than the moment asked for.
            Assert.Null(ObjectPressister.DeSerializeModel<PlanoAnual>("Teste_Recente", DateTime.Now.AddMinutes(1)));
        }
    }
}
