using System.Collections.Generic;

namespace GraphEditor {
	// Строка требования квеста в редакторе графов: [entity, token, items/value], как в требованиях сервера
	public class QuestRequirements {
		public string entity;
		public string token;
		public List<string> items = new List<string>();
		public int value;

		public QuestRequirements() {
		}

		public QuestRequirements(QuestRequirements requirements) {
			entity = requirements.entity;
			token = requirements.token;
			items = new List<string>(requirements.items);
			value = requirements.value;
		}
	}
}
