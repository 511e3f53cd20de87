/*
 * Supplies open database connections of any IDbConnection type through a lazily created shared
 * instance, with static S-prefixed wrappers that forward to it. Init or SInit must store a
 * connection string first; otherwise each attempt throws an ArgumentException inside the retry
 * loop. GetConnection builds a new connection on every call, sets the stored string, opens it and
 * retries on failure. ReleaseConnection closes and disposes it, and ExecuteInContext wraps the two
 * around a callback. The retry counter lives on the instance, so it is shared by all calls made
 * through Default.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;




namespace RenleVan.Base
{
  public class ConnectionManager<T> where T : IDbConnection, new() 
  {
    /// <summary>
    /// Callback that ExecuteInContext runs with the connection it obtained.
    /// </summary>
    public delegate void Execute(T con);

    static ConnectionManager<T> _default;
    public static ConnectionManager<T> Default
    {
      get
      {
        // The instance is created on first access and reused after that.
        if (_default == null)
          _default = new ConnectionManager<T>();
        return _default;
      }
    }
          
    protected const int MAX_CONNECTIONS = 5;

    public string ConnectionString
    {
      get { return _conStr; }
    }

    public ConnectionManager()
    {
    }

    /// <summary>
    /// Inicializa
    /// </summary>
    /// <param name="conStr"></param>
    public void Init(string conStr)
    {
      _conStr = conStr;
    }

    public static void SInit(string conStr)
    {
      Default.Init(conStr);
    }

    /// <summary>
    /// Obtem uma connection nova e aberta.
    /// Se falhar, tenta novamente ate o limite de tentativas.
    /// </summary>
    /// <returns></returns>
    public static T SGetConnection()
    { 
      return Default.GetConnection();
    }

    
    public virtual T GetConnection()
    {
      if (retryCount == MAX_CONNECTIONS)
      {
        return default(T);
      }

      try
      {
        T con = default(T);

        if (con == null)
          con = new T();

        if (string.IsNullOrEmpty(_conStr))
          throw new ArgumentException(Mensagens.ConnectionStringInvalida);

        con.ConnectionString = _conStr;

        if (con.State != ConnectionState.Open)
          con.Open();

        // Clearing the counter on success gives the next failure a full set of attempts.
        retryCount = 0;
        return con;
      }
      catch (Exception e)
      {
        // After MAX_CONNECTIONS failed attempts the error is shown once and null (default) is
        // returned; retryCount is reset, so the next call tries again.
        if (retryCount == MAX_CONNECTIONS - 1)
        {
          retryCount = 0;
          FrmException.Show("Erro ao obter connection:", e);
          return default(T);
        }

        retryCount++;
        // Each failed attempt recurses, so the depth is bounded by MAX_CONNECTIONS.
        return GetConnection();
      }
    }

    

    /// <summary>
    /// Libera uma conexao.
    /// </summary>
    /// <param name="con"></param>
    public static void SReleaseConnection(T con)
    {
      Default.ReleaseConnection(con);
    }

    public static void ExecuteInContext(Execute func)
    {
      // If every attempt fails, con is default(T) and func receives it as it is.
      T con = SGetConnection();
      try
      {
        func(con);
      }
      finally {
        // Runs even if func throws, so the connection is always closed.
        SReleaseConnection(con);
      }
    }

    public virtual void ReleaseConnection(T con)
    {
      // Accepts the default(T) that GetConnection returns after repeated failures.
      if (con == null)
        return;

      con.Close();
      con.Dispose();
    }

    public static void SReset()
    {
      Default.Reset();
    }

    public void Reset()
    {
      // Disposes every queued connection, leaving the queue empty.
      while (connectionsAvailable.Count > 0)
      {
        var c = connectionsAvailable.Dequeue();
        c.Dispose();
      }
    }

    protected Queue<T> connectionsAvailable = new Queue<T>(MAX_CONNECTIONS);

    protected string _conStr;
    private int retryCount = 0;
  }
}
