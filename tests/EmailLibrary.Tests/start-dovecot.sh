#!/bin/bash
# Starts a private dovecot (IMAP, IMAPS and submission) on 127.0.0.1 for the tests, as root.
# Usage: start-dovecot.sh DIR IMAP_PORT IMAPS_PORT SUBMISSION_PORT RELAY_PORT USER SECRET
# SECRET is both the password and the OAuth token (XOAUTH2 hands the token to the passdb).
# Submitted mail is relayed to 127.0.0.1:RELAY_PORT (the test's SMTP sink).
# Needs Debian's dovecot-imapd, dovecot-submissiond and openssl.
set -e
dir=$1; imap=$2; imaps=$3; sub=$4; relay=$5; user=$6; secret=$7
mkdir -p "$dir/run" "$dir/mail"
chown dovecot:dovecot "$dir/mail"
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost \
  -keyout "$dir/key.pem" -out "$dir/cert.pem" >/dev/null 2>&1
echo "$user:{PLAIN}$secret" > "$dir/passwd"
cat > "$dir/dovecot.conf" <<CONF
base_dir = $dir/run
state_dir = $dir/run
log_path = $dir/dovecot.log
protocols = imap submission
listen = 127.0.0.1
ssl = yes
ssl_cert = <$dir/cert.pem
ssl_key = <$dir/key.pem
disable_plaintext_auth = no
auth_mechanisms = plain login xoauth2 oauthbearer
passdb {
  driver = passwd-file
  args = scheme=PLAIN $dir/passwd
}
userdb {
  driver = static
  args = uid=dovecot gid=dovecot home=$dir/mail/%u
}
first_valid_uid = 1
mail_location = maildir:~/Maildir
namespace inbox {
  inbox = yes
  separator = /
  mailbox Sent {
    special_use = \Sent
    auto = create
  }
  mailbox Trash {
    special_use = \Trash
    auto = create
  }
  mailbox Archive {
    auto = create
  }
}
service imap-login {
  inet_listener imap {
    port = $imap
  }
  inet_listener imaps {
    port = $imaps
    ssl = yes
  }
}
service submission-login {
  inet_listener submission {
    port = $sub
  }
}
hostname = localhost
submission_relay_host = 127.0.0.1
submission_relay_port = $relay
submission_relay_trusted = yes
CONF
# dovecot forks into the background; its output is kept away from the caller's pipes.
dovecot -c "$dir/dovecot.conf" </dev/null >/dev/null 2>"$dir/start.err" || { cat "$dir/start.err" >&2; exit 1; }
