namespace DravoVik.Views;

/// <summary>Les nouveautés d'une ou de plusieurs versions : celles de la version installée,
/// ou celles d'une mise à jour à accepter ou à remettre à plus tard.</summary>
public partial class NouveautesVue : FeuilleVue
{
    public NouveautesVue()
    {
        // Builds the sheet from its markup; bindings expect a NouveautesViewModel.
        InitializeComponent();
    }
}
