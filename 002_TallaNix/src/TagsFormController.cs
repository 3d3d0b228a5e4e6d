using System.Collections.Generic;
using TallaNix.Data;
using TallaNix.Forms;

namespace TallaNix
{
    /// <summary>
    /// Keeps the one tags form: the server's points found by a name fragment, dragged from there
    /// onto the folder grid.
    /// </summary>
    public class TagsFormController
    {
        private readonly AppInfrastructure _infr;
        private TagsForm _form;

        public TagsFormController()
        {
            _infr = AppInfrastructure.Instance;
        }

        public void Initialize()
        {
            _form = new TagsForm();
            _form.SetController(this);
        }

        public void ShowForm()
        {
            FindTags(_form.nameTextEdit.Text);
            if (!_form.Visible)
                _form.Show(_infr.MainForm);
            _form.Activate();
        }

        /// <summary>
        /// An empty fragment lists every point.
        /// </summary>
        internal void FindTags(string objectNameFr)
        {
            var criteria = new TagSearchCriteria { ObjectNameFr = string.IsNullOrEmpty(objectNameFr) ? null : objectNameFr };
            _form.tagsBindingSource.DataSource = _infr.Model.FindTags(TagTypeSet.All, criteria);
        }

        /// <summary>
        /// The listed points belong to the model that is being reloaded, so the list is emptied.
        /// </summary>
        public void Reset()
        {
            _form.tagsBindingSource.DataSource = typeof(List<Tag>);
        }

        public void Dispose()
        {
            if (_form == null)
                return;
            _form.Dispose();
            _form = null;
        }
    }
}
