// The library's example: runs the pending updates, saves a model and reads it back, and checks
// each text given as an argument.
using System;
using PAAServices;
using PAAServices.PlanosAnuais;

foreach (var descricao in UpdateBase.RunUpdates())
    Console.WriteLine("Atualização: " + descricao);

ObjectPressister.SerializeModel(new PlanoAnual { AnoLetivo = 2026, DisponovelParaConsulta = true }, "Exemplo");
var plano = ObjectPressister.DeSerializeModel<PlanoAnual>("Exemplo");
Console.WriteLine("Lido: ano letivo {0}, disponível para consulta {1}", plano.AnoLetivo, plano.DisponovelParaConsulta);

foreach (var texto in args)
    Console.WriteLine("{0}: {1}", texto, TextValidator.ContainsInvalidCharacters(texto) ? "caracteres inválidos" : "válido");
