using System;
using SharpMap.Data;
using SharpMap.Geometries;

namespace RenleVan.Core.Layers
{
    /// <summary>
    /// Provider whose features can be inserted, updated and deleted through the feature cache.
    /// </summary>
    public interface IVSEditavel : IVSProvider
    {
        bool Editavel { get; set; }                 // a layer é editável(user can use snap to this layer, per exemplo)
        bool EmEdicao { get; set; }                 // está em modo de edição,o desenho e populacao do featurecache é afectado por este estado
        /// <summary>
        /// PodeInserir and PodeApagar only matter while EmEdicao is true; they also drive which
        /// commands are enabled.
        /// </summary>
        bool PodeInserir { get; set; }              // PodeInserir, PodeApagar aplicam-se so quando EmEdicao==true
        bool PodeApagar { get; set; }               // <-- condicoes para activar e desactivar interface

        /// <summary>
        /// Returns the new cache item, so the caller gets the entry created for the inserted
        /// feature.
        /// </summary>
        FeatureCacheItem Insert( Geometry Geom,object[] ItemArray );
        /// <summary>
        /// Update and Delete return false on failure; MensagemErro then holds the reason.
        /// </summary>
        bool Update(long OID, Geometry Geom, object[] ItemArray );
        bool Delete( long OID );
        string MensagemErro { get; }

        /// <summary>
        /// Cria um registo vazio para inserção com todas as colunas com NotNull possivel colocadas a 'DBNull.Value' e resto a null
        /// </summary>
        /// <returns></returns>
        FeatureDataRow NewRow();

        //// <summary>
        /// Muda o tipo de operação de edição efeituada sobre uma feature
        /// </summary>
        void AlteraStatusElemCache(long oid, FeatureCacheItem.OperacaoEdicao status);

        //// <summary>
        /// Grava todas as alteração efectuadas a elementos em cache, definindo o status dos elementos inseridos a 'Consolidado'
        /// </summary>
        /// <returns></returns>
        bool GravaAlteracoesEmCache();
        /// <summary>
        /// Looks up the cached feature by OID, including pending edits made while in edit mode.
        /// </summary>
        FeatureCacheItem GetCacheItem(long OID);
        /// <summary>
        /// These handlers return bool, so a handler can refuse the insert, update or delete before
        /// it reaches the cache.
        /// </summary>
        event IVSEditavelEdicaoHandler OnBeforeInsert;
        event IVSEditavelEdicaoHandler OnBeforeUpdate;
        event IVSEditavelEdicaoHandler OnBeforeDelete;
       
    }
   /// <summary>
   /// Receives the provider, the OID, the geometry and the attribute values of the feature about to
   /// change.
   /// </summary>
   public delegate bool IVSEditavelEdicaoHandler(IVSEditavel ds, long OID, Geometry Geom, object[] ItemArray);
}
