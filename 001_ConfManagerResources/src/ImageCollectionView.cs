/*
 * An ImageCollection that takes its images from a shared collection instead of keeping its own.
 * Both constructors and CreateImages fetch the shared ImageSource from
 * SharedImageCollectionComponent.Instance, so Images returns the shared images. Design-time
 * attributes keep the images, stream and transparent color out of generated code, and only
 * ImageSize is written. A custom CodeDom serializer reuses the base ImageCollection serializer and
 * removes SetKeyName calls from its output.
 */
using System.ComponentModel;
using DevExpress.Utils;
using System.Drawing;
using DevExpress.Utils.Drawing;
using System.ComponentModel.Design.Serialization;
using System.CodeDom;

namespace ConfManagerResources
{
	[DesignerSerializer(typeof(ImageCollectionViewCodeDomSerializer),
		typeof(System.ComponentModel.Design.Serialization.CodeDomSerializer))]
	public class ImageCollectionView : ImageCollection, ISupportInitialize {
		/// <summary>
		/// Replaced on every EnsureSharedCollection call, so it follows whatever the shared
		/// component currently exposes.
		/// </summary>
		private ImageCollection _sharedCollection;

		public ImageCollectionView() {
			InitializeComponent();
		}
		public ImageCollectionView(IContainer container) :
			base(container) {
			InitializeComponent();
		}

		private void InitializeComponent() {
			EnsureSharedCollection();
		}
		/// <summary>
		/// The shared collection is fetched here too, so the result does not depend on
		/// InitializeComponent having already run.
		/// </summary>
		protected override Images CreateImages(bool allowModifyImages) {
			EnsureSharedCollection();
			return _sharedCollection.Images;
		}
		private void EnsureSharedCollection() {
			this._sharedCollection = SharedImageCollectionComponent.Instance.SharedImageCollection.ImageSource;
		}

		#region design time support

		/// <summary>
		/// Hidden from serialization so the shared images are not written into this component's
		/// designer code.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new Images Images {
			get {
				return this._sharedCollection.Images;
			}
		}
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new ImageCollectionStreamer ImageStream {
			get {
				return base.ImageStream;
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)]
		public new Color TransparentColor {
			get {
				return base.TransparentColor;
			}
		}

		/// <summary>
		/// Serialized but not shown in the property grid; a 16x16 size equals the default and is
		/// left out of generated code.
		/// </summary>
		[
		Browsable(false),
		DefaultValue(typeof(Size), "16, 16"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
		]
		public new Size ImageSize {
			get {
				return base.ImageSize;
			}
			set {
				base.ImageSize = value;
			}
		}
		/// <summary>
		/// The grid-visible editor for ImageSize; it is not serialized itself, and
		/// BeginInit/EndInit group the size change into one update.
		/// </summary>
		[
		Localizable(true), RefreshProperties(RefreshProperties.All), Browsable(true), DefaultValue(typeof(Size), "16, 16"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size ImageSizeNew {
			get {
				return base.ImageSize;
			}
			set {
				BeginInit();
				base.ImageSize = value;
				EndInit();
			}
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}

		#endregion
	}

	internal class ImageCollectionViewCodeDomSerializer : CodeDomSerializer {
		public override object Deserialize(System.ComponentModel.Design.Serialization.IDesignerSerializationManager manager,
		  object codeObject) {
			// Asks for the serializer registered for ImageCollection, so loading behaves as it
			// does for a plain ImageCollection.
			CodeDomSerializer serilizer = (CodeDomSerializer)manager.GetSerializer(typeof(ImageCollectionView).BaseType,
				typeof(System.ComponentModel.Design.Serialization.CodeDomSerializer));
			return serilizer.Deserialize(manager, codeObject);
		}

		public override object Serialize(System.ComponentModel.Design.Serialization.IDesignerSerializationManager manager, object value) {
			CodeDomSerializer serilizer = (CodeDomSerializer)manager.GetSerializer(typeof(ImageCollectionView).BaseType,
				typeof(System.ComponentModel.Design.Serialization.CodeDomSerializer));
			object codeObject = serilizer.Serialize(manager, value);

			CodeStatementCollection statements = codeObject as CodeStatementCollection;
			if(statements != null) {
				// Walks backwards so RemoveAt only shifts statements already checked; with 3
				// statements, removing index 2 leaves indices 0 and 1 unchanged.
				for(int i = statements.Count - 1; i >= 0; i--) {
					CodeStatement statement = statements[i];
					string methodName;
					if(IsMethod(statement, out methodName)) {
						if(methodName == "SetKeyName") {
							statements.RemoveAt(i);
						}
					}
				}
			}
			return codeObject;
		}
		/// <summary>
		/// True only for an expression statement that invokes a method with a non-null name, which
		/// is returned through methodName.
		/// </summary>
		static bool IsMethod(CodeStatement statement, out string methodName) {
			methodName = null;
			CodeExpressionStatement expressionStatement = statement as CodeExpressionStatement;
			if(expressionStatement == null)
				return false;
			CodeMethodInvokeExpression methodInvoke = expressionStatement.Expression as CodeMethodInvokeExpression;
			if(methodInvoke == null)
				return false;
			CodeMethodReferenceExpression methodReference = methodInvoke.Method;
			if(methodReference == null)
				return false;
			methodName = methodReference.MethodName;
			return methodName != null;
		}
	}
}//end of namespace
