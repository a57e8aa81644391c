// The browser report designer in its plainest form: the custom element <ll-webreportdesigner> with the
// attributes WebReportDesignerRenderer writes (backendurl, defaultproject, customdata, auth_type, auth_token).
// It starts a designer session (InitWRD), keeps it alive (TouchWRD), lists the repository's projects and
// folders, opens the chosen project (LoadListLabelRepositoryProject) and shows its objects (GetObjectList).
(function () {
    'use strict';

    var FRONTEND_VERSION = '28.0.0';
    var RESTORE_TOKEN_KEY = 'll-webreportdesigner-restoretoken';

    function escapeText(text) {
        var div = document.createElement('div');
        div.textContent = text == null ? '' : String(text);
        return div.innerHTML;
    }

    class LlWebReportDesigner extends HTMLElement {
        connectedCallback() {
            if (this._started) {
                return;
            }
            this._started = true;
            this.backendUrl = this.getAttribute('backendurl') || '/WebReportDesigner/';
            if (this.backendUrl.charAt(this.backendUrl.length - 1) !== '/') {
                this.backendUrl += '/';
            }
            this.defaultProject = this.getAttribute('defaultproject') || '';
            this.customData = this.getAttribute('customdata') || '';
            this.authType = this.getAttribute('auth_type') || '';
            this.authToken = this.getAttribute('auth_token') || '';
            this.instanceId = null;
            this.folderId = '';
            this.innerHTML = '<div class="ll-wrd-status"></div><div class="ll-wrd-repository"></div><div class="ll-wrd-project"></div>';
            this.start().catch(this.showError.bind(this));
        }

        disconnectedCallback() {
            if (this._touchTimer) {
                clearInterval(this._touchTimer);
            }
            if (this.instanceId) {
                this.call('GET', 'RemoveInstance', { prepareForDeletionOnly: false }).catch(function () { });
            }
        }

        part(name) {
            return this.querySelector('.ll-wrd-' + name);
        }

        status(text) {
            this.part('status').textContent = text;
        }

        showError(error) {
            this.status('Error: ' + (error && error.message ? error.message : error));
        }

        // One call of the designer's backend: query values in the URL, an optional JSON body, the session
        // in the X-Instance header. Answers with the parsed JSON; a non-success status rejects.
        call(method, action, query, body) {
            var url = this.backendUrl + action;
            var parts = [];
            Object.keys(query || {}).forEach(function (key) {
                if (query[key] !== undefined && query[key] !== null) {
                    parts.push(encodeURIComponent(key) + '=' + encodeURIComponent(query[key]));
                }
            });
            if (parts.length > 0) {
                url += '?' + parts.join('&');
            }
            var headers = {};
            if (this.instanceId) {
                headers['X-Instance'] = this.instanceId;
            }
            if (this.authType === 'JWT' && this.authToken) {
                headers['Authorization'] = 'Bearer ' + this.authToken;
            }
            var init = { method: method, headers: headers };
            if (method === 'POST') {
                headers['Content-Type'] = 'application/json';
                init.body = JSON.stringify(body === undefined ? null : body);
            }
            return fetch(url, init).then(function (response) {
                return response.text().then(function (text) {
                    if (!response.ok) {
                        // An error answer carries its text as {"error": "..."}; other answers show as they are.
                        var message = text;
                        try {
                            var answer = JSON.parse(text);
                            if (answer && answer.error) {
                                message = answer.error;
                            }
                        } catch (e) {
                            // not JSON
                        }
                        var error = new Error(message || (action + ': ' + response.status));
                        error.status = response.status;
                        throw error;
                    }
                    return text ? JSON.parse(text) : null;
                });
            });
        }

        start() {
            var self = this;
            return this.call('GET', 'FrontendVersionWRD', { frontendVersion: FRONTEND_VERSION }).then(function (matches) {
                if (!matches) {
                    throw new Error('The designer script does not match the server version.');
                }
                var restoreToken = window.localStorage ? localStorage.getItem(RESTORE_TOKEN_KEY) : null;
                return self.call('GET', 'InitWRD', { customData: self.customData, restoreToken: restoreToken });
            }).then(function (instance) {
                self.instanceId = instance.InstanceID;
                if (window.localStorage) {
                    localStorage.setItem(RESTORE_TOKEN_KEY, instance.RestoreToken);
                }
                self._touchTimer = setInterval(function () {
                    self.call('GET', 'TouchWRD').catch(self.showError.bind(self));
                }, 60000);
                if (instance.BackupFiles && instance.BackupFiles.length > 0) {
                    self.status(instance.BackupFiles.length + ' project backup(s) can be restored.');
                } else {
                    self.status('Session started.');
                }
                return self.defaultProject ? self.open(self.defaultProject, self.defaultProject) : self.list('');
            });
        }

        // Lists the projects and folders of a folder ("" is the root); a click opens a project or a folder.
        list(folderId) {
            var self = this;
            this.folderId = folderId;
            return this.call('POST', 'GetSpecificRepositoryItems', { folderId: folderId }, null).then(function (items) {
                var html = '<h3>Projects</h3><ul>';
                if (folderId) {
                    html += '<li><a href="#" data-folder="">..</a></li>';
                }
                (items || []).forEach(function (item) {
                    var attribute = item.Type === 'repos/folder' ? 'data-folder' : 'data-project';
                    html += '<li><a href="#" ' + attribute + '="' + escapeText(item.InternalID) + '" data-name="' +
                        escapeText(item.UIName) + '">' + escapeText(item.UIName) + '</a></li>';
                });
                html += '</ul>';
                var container = self.part('repository');
                container.innerHTML = html;
                container.querySelectorAll('a').forEach(function (link) {
                    link.addEventListener('click', function (event) {
                        event.preventDefault();
                        var action = link.hasAttribute('data-project')
                            ? self.open(link.getAttribute('data-project'), link.getAttribute('data-name'))
                            : self.list(link.getAttribute('data-folder'));
                        action.catch(self.showError.bind(self));
                    });
                });
            });
        }

        // Opens a project of the repository (the server locks it) and shows its objects.
        open(repositoryItemID, name) {
            var self = this;
            this.status('Opening ' + name + ' ...');
            return this.call('GET', 'LoadListLabelRepositoryProject', { repositoryItemID: repositoryItemID, printerless: true })
                .then(function () {
                    return self.call('GET', 'GetObjectList');
                }, function (error) {
                    if (error.status === 409) {
                        throw new Error('The project ' + name + ' is opened by another user.');
                    }
                    throw error;
                })
                .then(function (objects) {
                    self.status('Project ' + name + ' is open.');
                    var html = '<h3>' + escapeText(name) + '</h3><ul>';
                    (objects || []).forEach(function (obj) {
                        html += '<li>' + escapeText(obj.Name) + ' (' + escapeText(obj.ObjectType) + ')</li>';
                    });
                    html += '</ul>';
                    self.part('project').innerHTML = html;
                });
        }
    }

    if (!window.customElements.get('ll-webreportdesigner')) {
        window.customElements.define('ll-webreportdesigner', LlWebReportDesigner);
    }
})();
