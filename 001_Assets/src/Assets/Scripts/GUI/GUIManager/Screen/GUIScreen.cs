using System;

namespace GameGUI
{
	// Экран: корневой вид логической сцены. Загрузившись, регистрируется в IGUIManager, который его показывает
	public abstract class GUIScreen : GUIView, IGUIScreen
	{
		public event Action<GUIScreen> onOpen;
		public event Action<GUIScreen> onClose;
		public event Action<GUIScreen> onDestroy;

		public virtual UIMode uiMode { get { return UIMode.None; } }

		public virtual bool isProfileButtonAvalible { get { return false; } }

		private bool _isOpened;

		private readonly LazyInjection<IGUIManager> _guiManager = new LazyInjection<IGUIManager>();

		protected override void Start()
		{
			base.Start();
			_guiManager.instance.registerScreen(this);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (onDestroy != null)
				onDestroy(this);
		}

		public override void show()
		{
			base.show();

			if (_isOpened)
				return;

			_isOpened = true;
			if (onOpen != null)
				onOpen(this);
		}

		// экран закрывается при уходе с него; его сцену выгружает менеджер сцен
		public override void close()
		{
			if (!_isOpened)
				return;

			_isOpened = false;
			if (onClose != null)
				onClose(this);

			base.hide();
		}
	}
}
