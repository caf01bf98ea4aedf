namespace Draderel.Installer.ViewModels
{
    /// <summary>
    /// Navigation contract for a wizard; buttons are shown and enabled according to these queries
    /// before Prev, Next or Close are called.
    /// </summary>
    public interface IWizardViewModel
    {
        /// <summary>
        /// Wenn die aktuelle Page fertig ist, dann muss diese Methode aufgerufen werden.
        /// </summary>
        void PageCompleted();

        /// <summary>
        /// Kann die aktuelle Page zurückgesetzt werden auf die vorletzte?
        /// DAs hängt vom Flag Boolean CanReturn ab, in der Seite.
        /// </summary>
        bool CanPrev();

        /// <summary>
        /// Es wird zurück gegangen auf die vorletzte Seite.
        /// </summary>
        void Prev();

        /// <summary>
        /// Kann aktuelle Page verlassen werden, und weiter geht es zur neuen Page?
        /// Also praktisch kann der Button Weiter auf der aktuelle Page aktiviert werden.
        /// </summary>
        bool CanNext();

        /// <summary>
        /// Soll überhaupt ein Button angezeigt werden, um zur nächsten Seite weiter zu gehene.
        /// Wenn beispielsweise gerade ein Vorgang läuft, dann sagt diese Methode, ob der nextButton
        /// überhaupt angezeigt werden soll, oder nicht.
        /// </summary>
        bool ShowNext();

        /// <summary>
        /// Es wird weiter geganen auf die nächste Seite im Wizard.
        /// </summary>
        void Next();

        /// <summary>
        /// Gibt es noch einen weiteren Schritt im Wizard, der angezeigt werden kann?
        /// Der BTN Weiter kann nur angezeigt werden, wenn der Wizard noch nicht auf letzter Seite steht.
        /// </summary>
        bool HasNextPage();

        /// <summary>
        /// Hier ist die Seite, die gerade angezeigt wird. und Manipuliert werden kann
        /// Oder nicht. Das kann man dann machen, wie man will.
        /// </summary>
        IWizardPageViewModel CurrentPage { get; }

        /// <summary>
        /// Wird am Wizard der Close aufgerufen, dann fragt es über diesen Methodenaufruf ob
        /// der Close Button angezeigt werden soll. Und manchmal kann nicht jederzeit der Wizard
        /// geschlossen werden. Wenn es also zB nicht besondere Handlungen gibt, braucht der nicht
        /// durchgeführt werden.
        /// </summary>
        bool CanClose();
        /// <summary>
        /// Closes the wizard; isClosing tells whether the window is already closing, as opposed to
        /// a close requested from within the wizard, so the implementation should not try to close
        /// it again.
        /// </summary>
        void Close(bool isClosing);
    }
}
