/*
 * Sends local file paths to the view model's Deposer, either from files dropped on the control or
 * from a multi-select file dialog; without an ImportViewModel as data context, neither path does
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using DravoVik.ViewModels;

namespace DravoVik.Views;

public partial class ImportVue : UserControl
{
    public ImportVue()
    {
        InitializeComponent();
        // Drop events only arrive once drops are allowed.
        DragDrop.SetAllowDrop(this, true);
        AddHandler(DragDrop.DropEvent, async (_, e) =>
        {
            if (DataContext is ImportViewModel vm && e.DataTransfer.TryGetFiles() is { } fichiers)
                await vm.Deposer(fichiers.Select(x => x.Path.LocalPath));
        });
    }

    public async void Choisir(object? sender, RoutedEventArgs e)
    {
        TopLevel? niveau = TopLevel.GetTopLevel(this);
        // A control not yet attached has no top level, hence no picker.
        if (niveau == null || DataContext is not ImportViewModel vm) return;
        IReadOnlyList<IStorageFile> fichiers = await niveau.StorageProvider.OpenFilePickerAsync(
            new FilePickerOpenOptions { AllowMultiple = true, FileTypeFilter = [new FilePickerFileType("PDF, JPG, PNG") { Patterns = ["*.pdf", "*.jpg", "*.jpeg", "*.png"] }]});
        await vm.Deposer(fichiers.Select(f => f.Path.LocalPath));
    }
}
