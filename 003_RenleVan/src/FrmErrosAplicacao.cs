using System;
using System.Collections.Generic;
using RenleVan.Core;

namespace RenleVan
{
    /// <summary>
    /// Lista os erros que os layers de um mapa notificaram, como FrmExceptionList lista os de uma
    /// operação: cada mensagem com o nome do seu layer à frente.
    /// </summary>
    public class FrmErrosAplicacao : FrmExceptionList
    {
        /// <summary>
        /// Mostra os erros num diálogo modal. Um erro sem layer (o do desenho do mapa) fica só com
        /// a sua mensagem.
        /// </summary>
        public static void Mostra(List<ErroAplicacao> erros)
        {
            List<Exception> lista = new List<Exception>();
            foreach (ErroAplicacao erro in erros)
                lista.Add(erro.lyr == null ? erro.ex : new Exception(erro.lyr.LayerName + ": " + erro.ex.Message, erro.ex));
            using (FrmErrosAplicacao f = new FrmErrosAplicacao())
            {
                f.Mostra(lista);
            }
        }
    }
}
