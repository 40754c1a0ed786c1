namespace Data.Server {
    /// <summary>
    /// Сообщение клиента серверу: имя команды, номер запроса и открытые поля наследника (аргументы команды); они и уходят на сервер.
    /// </summary>
    public class SMBase {
        /// <summary>Имя команды</summary>
        public string name;

        /// <summary>Номер запроса; сервер возвращает его в ответе</summary>
        public int cmd_id;

        public SMBase() {
        }

        public SMBase(string name) {
            this.name = name;
        }

        /// <summary>Сервер, которому адресовано сообщение</summary>
        public virtual global::Server.ServerType serverType {
            get { return global::Server.ServerType.Game; }
        }

        /// <summary>Ответ ищется по имени команды, а не по номеру запроса</summary>
        public virtual bool answerByName {
            get { return false; }
        }
    }
} // Data.Server
