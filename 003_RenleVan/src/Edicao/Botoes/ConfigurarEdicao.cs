namespace RenleVan.Edicao.Botoes
{
    /// <summary>
    /// The editing settings under the name MotorEdicao.CriaUI first gave them. The command is
    /// EdicaoProps, which CriaUI creates; being abstract, this name gets no second button.
    /// </summary>
    abstract class ConfigurarEdicao : EdicaoProps
    {
    }
}
