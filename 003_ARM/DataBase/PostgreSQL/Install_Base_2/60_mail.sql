-- The mail server (MailServer) and Conf's Mailer window: the layouts (formats and templates), the
-- transports and their schedules, the tasks with their objects, the tree of tasks, the archive of
-- what was sent and received, the values kept for a manual send, the requests to the mail server
-- and the e-signature keys.
CREATE TABLE IF NOT EXISTS ms_maket (
  idmaket integer PRIMARY KEY,
  maketname varchar(255),
  idclass integer DEFAULT 1,
  is_sql integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS ms_template (
  idmaket integer PRIMARY KEY,
  templatemaket text
);
CREATE TABLE IF NOT EXISTS ms_transport (
  idtransport integer PRIMARY KEY,
  transportname varchar(255),
  direction char(1) DEFAULT 'O',
  transport_type integer DEFAULT 0,
  combine_bitmap integer DEFAULT 0,
  email_sender varchar(255),
  email_codepage integer DEFAULT 0,
  email_pop3_addres varchar(255),
  email_pop3_port integer DEFAULT 110,
  email_pop3_login varchar(255),
  email_pop3_passwd varchar(255),
  email_pop3_secure integer DEFAULT 0,
  email_smtp_addres varchar(255),
  email_smtp_port integer DEFAULT 25,
  email_smtp_login varchar(255),
  email_smtp_passwd varchar(255),
  email_smtp_secure integer DEFAULT 0,
  email_smtp_ad_domen varchar(255),
  email_smtp_auth_type integer DEFAULT 0,
  email_proxy_addr varchar(255),
  email_proxy_port integer DEFAULT 0,
  email_proxy_login varchar(255),
  email_proxy_passwd varchar(255),
  savefile_path varchar(500),
  savefile_typeftp integer DEFAULT 0,
  uppd_server_addr varchar(255),
  uppd_server_port integer DEFAULT 0,
  uppd_user varchar(255),
  uppd_password varchar(255),
  web_method varchar(20),
  web_content_type varchar(255),
  web_url varchar(1000),
  web_auth_type integer DEFAULT 0,
  web_user varchar(255),
  web_password varchar(255),
  web_response_ok varchar(255),
  web_response_fail varchar(255),
  web_error_tag varchar(255),
  web_use_sign integer DEFAULT 0,
  web_sign_id integer DEFAULT 0,
  inbox varchar(500),
  outbox varchar(500),
  periodity integer DEFAULT 0,
  week_schedule integer DEFAULT 0,
  retry_number integer DEFAULT 1,
  connection_start varchar(5) DEFAULT '00:00',
  connection_finish varchar(5) DEFAULT '23:59',
  mailer_sector integer DEFAULT 1,
  lastsuccesstransfer timestamp,
  lastwrongtransfer timestamp
);
CREATE TABLE IF NOT EXISTS ms_tasks (
  idtask integer PRIMARY KEY,
  idmaket integer DEFAULT 0,
  idtransport integer DEFAULT 0,
  taskname varchar(255) DEFAULT '',
  filemask varchar(255) DEFAULT '',
  combine_bitmap integer DEFAULT 0,
  date_mask varchar(50),
  number_mask varchar(50),
  decimal_separator varchar(1),
  zero_value varchar(50),
  null_value varchar(50),
  objectid varchar(255) DEFAULT '',
  energyunit integer DEFAULT 0,
  roundtype integer DEFAULT 0,
  roundplace integer DEFAULT 0,
  draplus integer DEFAULT 1,
  draminus integer DEFAULT 2,
  drrplus integer DEFAULT 3,
  drrminus integer DEFAULT 4,
  qrone integer DEFAULT 0,
  qrtwo integer DEFAULT 0,
  qrthree integer DEFAULT 0,
  qrfour integer DEFAULT 0,
  email_addres_list varchar(2000) DEFAULT '',
  email_subject varchar(500) DEFAULT '',
  email_inbodytext varchar(4000) DEFAULT '',
  text_encoding integer DEFAULT 0,
  type_source integer DEFAULT 0,
  usesign integer DEFAULT 0,
  idsign integer DEFAULT 0,
  convert_to_pdf integer DEFAULT 0,
  use_template_parser integer DEFAULT 0,
  select_node_denom varchar(50) DEFAULT '',
  sending_node_denom varchar(50) DEFAULT '',
  email_param_denom varchar(50) DEFAULT '',
  disable_pokaz_recalc integer DEFAULT 0,
  lastsuccesstransfer timestamp
);
CREATE TABLE IF NOT EXISTS ms_tasksparam (
  idtask integer NOT NULL,
  paramname varchar(50) NOT NULL,
  val varchar(4000)
);
CREATE TABLE IF NOT EXISTS ms_mailfiders (
  idtask integer NOT NULL,
  subelement_id integer NOT NULL,
  subelement_type char(1) DEFAULT 'F',
  codeinmaket varchar(255),
  direction integer DEFAULT 0,
  draplus integer DEFAULT 0,
  draminus integer DEFAULT 0,
  drrplus integer DEFAULT 0,
  drrminus integer DEFAULT 0,
  qrone integer DEFAULT 0,
  qrtwo integer DEFAULT 0,
  qrthree integer DEFAULT 0,
  qrfour integer DEFAULT 0,
  usesufix integer DEFAULT 1,
  sortnum integer DEFAULT 0
);
CREATE INDEX IF NOT EXISTS idx_ms_mailfiders ON ms_mailfiders (idtask, subelement_type);
CREATE TABLE IF NOT EXISTS t_mailertree (
  idnode integer PRIMARY KEY,
  namenode varchar(255),
  objref integer,
  parentref integer DEFAULT 0,
  sortnum integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS ms_urmaketlist (
  idtask integer NOT NULL
);
CREATE TABLE IF NOT EXISTS ms_archive (
  idarc integer NOT NULL,
  dt timestamp,
  idtask integer,
  filelink varchar(500),
  dtdata timestamp,
  ismanual integer,
  result varchar(4000),
  maketbody text,
  transportref integer,
  idmaket integer,
  isdel integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS ms_archivedata (
  idarc_ref integer NOT NULL,
  row_code varchar(50),
  data_code integer,
  data_val double precision,
  rcode integer,
  fidersid integer,
  dr integer
);
CREATE TABLE IF NOT EXISTS ms_compensation (
  src_idarc_ref integer NOT NULL,
  fidersid integer,
  directionid integer,
  dt timestamp,
  val double precision,
  dst_idarc_ref integer
);
CREATE TABLE IF NOT EXISTS ms_remoterequest (
  idrequest integer PRIMARY KEY,
  dtrequest timestamp,
  command integer,
  addinfo varchar(4000),
  dtdata timestamp,
  isdone integer DEFAULT 0
);
CREATE TABLE IF NOT EXISTS ms_datamanual (
  idfiders integer,
  dr integer,
  ind integer,
  codeinmaket varchar(255),
  value double precision,
  rcode integer,
  datapercentage double precision,
  fullmaket text
);
CREATE TABLE IF NOT EXISTS sp_esign (
  idsign integer PRIMARY KEY,
  namesign varchar(255),
  keypath varchar(500),
  keypwd varchar(500)
);
CREATE TABLE IF NOT EXISTS sp_descfirma (
  namefirma varchar(255),
  contractid integer
);
